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
        private sealed partial class PortalLoader
        {
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                // Cancelling puts retryCount back to the level that was asked for, since the list
                // shown is still that level's.
                Owner.retryCount = Progress;
                if (Owner.vodLoadCancel != null && !Owner.vodLoadCancel.IsCancellationRequested)
                {
                    Owner.vodLoadCancel.Cancel();
                }
                if (Owner.liveLoadCancel != null && !Owner.liveLoadCancel.IsCancellationRequested)
                {
                    Owner.liveLoadCancel.Cancel();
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
                PlaylistRefreshContext context = new PlaylistRefreshContext();
                context.Owner = this;
                var vodCancel = Owner.vodLoadCancel;
                bool shouldLoadSeries;
                if (Owner.GetPortalType() == PortalType.UserPass)
                {
                    // The step that triggers the series load differs by portal type: exactly 2
                    // here, 3 or more for the other portal.
                    shouldLoadSeries = Progress == 2;
                    context.Data = await ServiceLocator.GetXtreamClient().LoadCategoryPlaylistAsync(Title, Progress, Owner.vodLoadCancel.Token);
                }
                else
                {
                    shouldLoadSeries = Progress >= 3;
                    context.Data = await ServiceLocator.GetMagClient().LoadCategoryPlaylistAsync(Message, Caption, Title, Progress, Owner.vodLoadCancel.Token);
                }

                // The returned task is awaited, so the VOD list is filled and the wait dialog
                // closed before the cancellation sources below are touched.
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(context.RefreshAsync, DispatcherPriority.Send);

                // The VOD load is done, so its source is cancelled and cleared. A later Cancel
                // click then has nothing VOD-related left to stop. A source that a later open has
                // put in its place is left to that load.
                if (Owner.vodLoadCancel == vodCancel && Owner.vodLoadCancel != null && !Owner.vodLoadCancel.IsCancellationRequested)
                {
                    Owner.vodLoadCancel.Cancel();
                    Owner.vodLoadCancel = null;
                }

                // A series load follows only if the step asks for it, the playlist is busy and the
                // live source is still open. Otherwise the live source is cancelled and cleared,
                // so no load is left holding its token.
                if (shouldLoadSeries && Owner.GetIsPlaylistBusy() && Owner.liveLoadCancel != null && !Owner.liveLoadCancel.IsCancellationRequested)
                {
                    await Owner.LoadPlaylistAsync(UrlTypeEnum.Series, Owner.liveLoadCancel.Token);
                }
                else if (Owner.liveLoadCancel != null)
                {
                    if (!Owner.liveLoadCancel.IsCancellationRequested)
                    {
                        Owner.liveLoadCancel.Cancel();
                    }
                    Owner.liveLoadCancel = null;
                }
            }
        }

        private sealed class CategoryMenuContext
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
                Owner.Owner.Page.liveItems.ReplaceRange(Entries, Owner.Owner.Page.vodLoadCancel.Token);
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

        private async void PlaySeriesAsync(string title, string message, string caption, int progress)
        {
            PortalLoader loader = new PortalLoader();
            loader.Owner = this;
            loader.Progress = progress;
            loader.Title = title;
            loader.Message = message;
            loader.Caption = caption;

            // Any live load still running is stopped before the fresh sources are created below.
            if (liveLoadCancel != null && !liveLoadCancel.IsCancellationRequested)
            {
                liveLoadCancel.Cancel();
                liveLoadCancel = null;
            }
            if (FilterText.Any())
            {
                ClearFilter();
            }

            // With an empty title nothing is loaded and no wait dialog is pushed.
            if (loader.Title.IsNullOrEmpty())
            {
                retryCount = 1;
                return;
            }

            if (!loader.Message.IsNullOrEmpty())
            {
                NotificationMessage = "! RTMP : " + loader.Message;
            }

            // Both sources exist before the dialog is pushed, so its Cancel handler always finds
            // them set.
            vodLoadCancel = new CancellationTokenSource();
            liveLoadCancel = new CancellationTokenSource();
            loader.WaitDialog = new PleaseWait();
            loader.WaitDialog.CancelClick += loader.OnCancelClick;
            PushPage(loader.WaitDialog);
            SeriesColumn.Visibility = Visibility.Collapsed;

            // The token passed to Task.Run only keeps the work from starting if it is already
            // cancelled. Once running, LoadAsync relies on the tokens it reads itself.
            await Task.Run(() => loader.LoadAsync(), vodLoadCancel.Token);
        }

        private sealed class CategoryLoader2
        {
            public double Progress;
            public LiveSourceLoader Genres;

            internal async Task ShowCategoryAsync(XtreamCategory category, int categoryIndex)
            {
                CategoryLoadState state = new CategoryLoadState { Context = this, State = categoryIndex, Category = category };
                await DispatcherHelper.RunAsyncOnUI(state.ShowCategory, DispatcherPriority.Send);
            }

            internal async Task ShowGenreAsync(MagGenre genre, int genreIndex)
            {
                GenreCaptureContext state = new GenreCaptureContext { Context = this, State = genreIndex, Genre = genre };
                await DispatcherHelper.RunAsyncOnUI(state.ShowGenre, DispatcherPriority.Send);
            }
        }

        private sealed class SeriesSourceLoader
        {
            public PlayerPage Owner;
            public IList Categories;

            internal async Task LoadCategoriesAsync()
            {
                CategoryLoadContext context = new CategoryLoadContext();
                context.Context = this;
                context.Delay = belreren.MainWindow.ConfigMng.Instance.LogoSize;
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
                    // The VOD column is visible only while the playlist is busy.
                    Owner.Page.VodColumn.Visibility = !Owner.Page.GetIsPlaylistBusy() ? Visibility.Collapsed : Visibility.Visible;
                    Owner.Page.vodItems.Clear();
                    Owner.Page.vodItems.ReplaceRange((IEnumerable<M3UEntry>)PlaylistData.Entry, Owner.Page.vodLoadCancel.Token);
                }
                // A cancel has already popped the wait dialog, so the page under it is left.
                if (Owner.Dialog.IsArcsActive)
                {
                    Owner.Dialog.IsArcsActive = false;
                    Owner.Page.PopPage();
                }
                // The playlist panel slides in only while the header grid is not visible.
                if (Owner.Page.HeaderGrid.Visibility != Visibility.Visible)
                {
                    Owner.Page.SlidePlaylistPanel();
                }
            }
        }

        private sealed class GroupMenuContext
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
                // Cancelling a file load stops only the VOD source and leaves retryCount
                // unchanged.
                if (Owner.Page.vodLoadCancel != null && !Owner.Page.vodLoadCancel.IsCancellationRequested)
                {
                    Owner.Page.vodLoadCancel.Cancel();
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
                replacer.Entries = await M3UFile.Instance.LoadFromFileAsync(Owner.Value, Owner.Page.vodLoadCancel.Token);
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
