using libmpv.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;

namespace PlayerPages
{
    public sealed partial class PlayerPage
    {
        private sealed partial class SeriesLoader
        {
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                // Cancelling puts seriesLevel back to the level that was asked for, since the list
                // shown is still that level's.
                Owner.seriesLevel = Level;
                if (Owner.listLoadCancel != null && !Owner.listLoadCancel.IsCancellationRequested)
                {
                    Owner.listLoadCancel.Cancel();
                }
                if (Owner.logoLoadCancel != null && !Owner.logoLoadCancel.IsCancellationRequested)
                {
                    Owner.logoLoadCancel.Cancel();
                }
                DispatcherHelper.CheckBeginInvokeOnUI(CompleteCancel);
            }

            internal void CompleteCancel()
            {
                WaitDialog.IsArcsActive = false;
                Owner.PopPage();
            }

            internal async Task LoadAsync()
            {
                SeriesPlaylistRefreshContext context = new SeriesPlaylistRefreshContext();
                context.Owner = this;
                var listCancel = Owner.listLoadCancel;
                bool shouldLoadSeries;
                if (Owner.GetPortalType() == PortalType.UserPass)
                {
                    // The step that triggers the series load differs by portal type: exactly 2
                    // here, 3 or more for the other portal.
                    shouldLoadSeries = Level == 2;
                    context.Data = await ServiceLocator.GetXtreamClient().LoadCategoryPlaylistAsync(Id, Level, Owner.listLoadCancel.Token);
                }
                else
                {
                    shouldLoadSeries = Level >= 3;
                    context.Data = await ServiceLocator.GetMagClient().LoadCategoryPlaylistAsync(SeriesId, Title, Id, Level, Owner.listLoadCancel.Token);
                }

                // The returned task is awaited, so the series list is filled and the wait dialog
                // closed before the cancellation sources below are touched.
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(context.RefreshAsync, DispatcherPriority.Send);

                // The list load is done, so its source is cancelled and cleared. A later Cancel
                // click then has nothing list-related left to stop. A source that a later open has
                // put in its place is left to that load.
                if (Owner.listLoadCancel == listCancel && Owner.listLoadCancel != null && !Owner.listLoadCancel.IsCancellationRequested)
                {
                    Owner.listLoadCancel.Cancel();
                    Owner.listLoadCancel = null;
                }

                // A series load follows only if the step asks for it, logos are shown and the
                // logo source is still open. Otherwise the logo source is cancelled and cleared,
                // so no load is left holding its token.
                if (shouldLoadSeries && Owner.GetShowLogos() && Owner.logoLoadCancel != null && !Owner.logoLoadCancel.IsCancellationRequested)
                {
                    await Owner.LoadLogosAsync(UrlTypeEnum.Series, Owner.logoLoadCancel.Token);
                }
                else if (Owner.logoLoadCancel != null)
                {
                    if (!Owner.logoLoadCancel.IsCancellationRequested)
                    {
                        Owner.logoLoadCancel.Cancel();
                    }
                    Owner.logoLoadCancel = null;
                }
            }
        }

        private sealed class AudioTrackMenuContext
        {
            public string TrackName;
            public PlayerPage Page;

            internal void SelectMenuItem(object item)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    // Only the item whose header equals TrackName stays checked, so the menu acts
                    // as a single choice. Items that are not MenuItem, such as separators, are
                    // skipped.
                    menuItem.IsChecked = (string)menuItem.Header == TrackName;
                }
            }

            internal void ApplyAudioTrack()
            {
                Page.mpvPlayer.AudioTrack = TrackName;
            }
        }

        private sealed class EntryReplacer
        {
            public List<M3UEntry> Entries;
            public FileLoader Owner;

            internal void ReplaceEntries()
            {
                Owner.Owner.Page.liveItems.ReplaceRange(Entries, Owner.Owner.Page.listLoadCancel.Token);
                // A file playlist fills only the live list, and the VOD tab and the More button
                // are turned off with it.
                Owner.Owner.Page.VodTab.IsEnabled = false;
                Owner.Owner.Page.LiveMoreButton.Visibility = Visibility.Collapsed;
            }
        }

        private async void AutoPlayAndLoadTracks()
        {
            // ClearTrackMenusAsync is started without awaiting it; the clear and the load are
            // queued in that order on the UI thread.
            ClearTrackMenusAsync();
            await DispatcherHelper.RunAsyncOnUI(LoadTrackMenus);
        }

        private async void PlaySeriesAsync(string id, string seriesId, string title, int level)
        {
            SeriesLoader loader = new SeriesLoader();
            loader.Owner = this;
            loader.Level = level;
            loader.Id = id;
            loader.SeriesId = seriesId;
            loader.Title = title;

            // Any logo load still running is stopped before the fresh sources are created below.
            if (logoLoadCancel != null && !logoLoadCancel.IsCancellationRequested)
            {
                logoLoadCancel.Cancel();
                logoLoadCancel = null;
            }
            if (FilterText.Any())
            {
                ClearFilter();
            }

            // With an empty id nothing is loaded and no wait dialog is pushed.
            if (loader.Id.IsNullOrEmpty())
            {
                seriesLevel = 1;
                return;
            }

            if (!loader.SeriesId.IsNullOrEmpty())
            {
                NotificationMessage = "! RTMP : " + loader.SeriesId;
            }

            // Both sources exist before the dialog is pushed, so its Cancel handler always finds
            // them set.
            listLoadCancel = new CancellationTokenSource();
            logoLoadCancel = new CancellationTokenSource();
            loader.WaitDialog = new PleaseWait();
            loader.WaitDialog.CancelClick += loader.OnCancelClick;
            PushPage(loader.WaitDialog);
            SeriesColumn.Visibility = Visibility.Collapsed;

            // The token passed to Task.Run only keeps the work from starting if it is already
            // cancelled. Once running, LoadAsync relies on the tokens it reads itself.
            await Task.Run(() => loader.LoadAsync(), listLoadCancel.Token);
        }

        private sealed class LiveCategoryLoader
        {
            public double LogoSize;
            public LiveSourceLoader SourceLoader;

            internal async Task ShowCategoryAsync(XtreamCategory category, int categoryIndex)
            {
                CategoryLoadState state = new CategoryLoadState { Loader = this, Index = categoryIndex, Category = category };
                await DispatcherHelper.RunAsyncOnUI(state.ShowCategory, DispatcherPriority.Send);
            }

            internal async Task ShowGenreAsync(MagGenre genre, int genreIndex)
            {
                GenreCaptureContext state = new GenreCaptureContext { Loader = this, Index = genreIndex, Genre = genre };
                await DispatcherHelper.RunAsyncOnUI(state.ShowGenre, DispatcherPriority.Send);
            }
        }

        private sealed class SeriesSourceLoader
        {
            public PlayerPage Owner;
            public IList Categories;

            internal async Task LoadCategoriesAsync()
            {
                SeriesCategoryLoader context = new SeriesCategoryLoader();
                context.SourceLoader = this;
                context.LogoSize = belreren.MainWindow.ConfigMng.Instance.LogoSize;
                if (Owner.GetPortalType() == PortalType.UserPass)
                {
                    await AsyncEnumerableExtensions.ForEachAsync<XtreamCategory>(Categories, context.StartXtreamCategoryAsync, 1, default(CancellationToken));
                }
                else
                {
                    await AsyncEnumerableExtensions.ForEachAsync<MagCategory>(Categories, context.StartMagCategoryAsync, 1, default(CancellationToken));
                }
                // The snapshot is taken only after every category has been processed, and the More
                // button is enabled only then.
                DispatcherHelper.InvokeOnUI(CopyEntriesSnapshot, DispatcherPriority.Send);
            }

            internal void CopyEntriesSnapshot()
            {
                // A copy is taken, so later changes to seriesItems leave seriesEntries as it is.
                // An empty list gives a new empty list, never null.
                Owner.seriesEntries = Owner.seriesItems.Count > 0 ? new List<M3UEntry>(Owner.seriesItems) : new List<M3UEntry>();
                Owner.SeriesMoreButton.IsEnabled = true;
            }
        }

        private sealed class OpenFileContext
        {
            public string SearchText;
            public string ExpectedValue;
            public int MatchCount;
            public PlayerPage Owner;

            internal bool MatchesExpected(string value)
            {
                // The string == operator compares ordinally and is case-sensitive.
                return value == ExpectedValue;
            }
        }

        private sealed class PlaylistFetchContext
        {
            public PlaylistData PlaylistData;
            public PlaylistLoadContext Owner;

            internal async Task RefreshAsync()
            {
                await Task.Delay(5);
                // Null or empty data leaves the VOD list unchanged, but the dialog below is closed
                // either way.
                if (PlaylistData?.Entry != null && PlaylistData.Entry.Count > 0)
                {
                    // The VOD logo column is visible only while logos are shown.
                    Owner.Page.VodColumn.Visibility = !Owner.Page.GetShowLogos() ? Visibility.Collapsed : Visibility.Visible;
                    Owner.Page.vodItems.Clear();
                    Owner.Page.vodItems.ReplaceRange((IEnumerable<M3UEntry>)PlaylistData.Entry, Owner.Page.listLoadCancel.Token);
                }
                // A cancel has already popped the wait dialog, so the page under it is left.
                if (Owner.Dialog.IsArcsActive)
                {
                    Owner.Dialog.IsArcsActive = false;
                    Owner.Page.PopPage();
                }
                // The playlist panel slides in only while the header grid is not visible.
                if (Owner.Page.PlaylistGrid.Visibility != Visibility.Visible)
                {
                    Owner.Page.SlidePlaylistPanel();
                }
            }
        }

        private sealed class VideoTrackMenuContext
        {
            public string TrackName;
            public PlayerPage Page;

            internal void SelectMenuItem(object item)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    menuItem.IsChecked = (string)menuItem.Header == TrackName;
                }
            }

            internal void ApplyVideoTrack()
            {
                Page.mpvPlayer.VideoTrack = TrackName;
            }
        }

        private sealed class FileLoader
        {
            public PleaseWait WaitDialog;
            public FileLoadContext Owner;

            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                // Cancelling a file load stops only the list source and leaves seriesLevel
                // unchanged.
                if (Owner.Page.listLoadCancel != null && !Owner.Page.listLoadCancel.IsCancellationRequested)
                {
                    Owner.Page.listLoadCancel.Cancel();
                }
                DispatcherHelper.CheckBeginInvokeOnUI(CompleteCancel);
            }

            internal void CompleteCancel()
            {
                WaitDialog.IsArcsActive = false;
                Owner.Page.PopPage();
            }

            internal async Task LoadFileAsync()
            {
                EntryReplacer replacer = new EntryReplacer();
                replacer.Owner = this;
                replacer.Entries = await M3UFile.Instance.LoadFromFileAsync(Owner.Value, Owner.Page.listLoadCancel.Token);
                // A null or empty file result leaves the live list as it is. FinishLoad still
                // closes the dialog.
                if (replacer.Entries != null && replacer.Entries.Count > 0)
                {
                    await DispatcherHelper.RunAsyncOnUI(replacer.ReplaceEntries);
                }
                DispatcherHelper.InvokeOnUI(FinishLoad);
            }

            internal void FinishLoad()
            {
                // A cancel has already popped the wait dialog, so the page under it is left.
                if (!WaitDialog.IsArcsActive)
                    return;
                WaitDialog.IsArcsActive = false;
                Owner.Page.PopPage();
            }
        }
    }
}
