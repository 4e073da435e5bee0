using libmpv.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PlayerPages {
    public sealed partial class PlayerPage: Page, INotifyPropertyChanged
    {
        private async void OnPlaybackTickAsync(object sender, EventArgs e)
        {
            // When the filter is not busy, the timer is stopped before error handling, so the tick
            // does not fire again meanwhile. OnPlayerEnded starts it again.
            if (!GetIsFilterBusy())
            {
                progressTimer?.Stop();
                await DispatcherHelper.RunAsyncOnUI(HandlePlaybackError);
            }
            switch (GetNavigationState())
            {
                case NavigationState.RepeatCurrent:
                    // Moving to the next item needs a selected entry. Without one, nothing is
                    // loaded.
                    if (GetSelectedEntry() == null)
                        break;
                    // Next and Repeat wait 500 ms before reloading.
                    await Task.Delay(500);
                    await DispatcherHelper.RunAsyncOnUI(OnLoadingStarted);
                    break;
                case NavigationState.RepeatPlaylist:
                    await Task.Delay(500);
                    await DispatcherHelper.RunAsyncOnUI(OnPlaybackRestarting);
                    break;
            }
        }
        private async void OpenUrl(string message, string title)
        {
            PlaylistLoadContext loadContext = new PlaylistLoadContext();
            loadContext.Page = this;
            loadContext.Credentials = message;
            // Any live load still running from the previous open is stopped before a new one is
            // prepared.
            if (liveLoadCancel != null && !liveLoadCancel.IsCancellationRequested)
            {
                liveLoadCancel.Cancel();
                liveLoadCancel = null;
            }
            if (loadContext.Credentials.IsNullOrEmpty())
                loadContext.Credentials = ResourceStringLoader.LookupString(1152005098);
            if (FilterText.Any())
                ClearFilter();
            string pin = belreren.MainWindow.ConfigMng.Instance.Pin;
            // A PIN is asked only when one is configured. The credentials must also be the default
            // fallback, or the title must contain one of the listed strings, ignoring case.
            if (pin.Any() && (loadContext.Credentials == ResourceStringLoader.LookupString(1152005098) ||
                title.IndexOfAnyArrayInsensitive(new string[] {
                    ResourceStringLoader.LookupString(1152004169),
                    ResourceStringLoader.LookupString(1152004287),
                    ResourceStringLoader.LookupString(1152004261),
                    ResourceStringLoader.LookupString(1151993025) }) != -1))
            {
                belreren.Controls.MessageBox.MsgBoxResult result = await PinDialog.Show(pin, this);
                // Any result other than Ok aborts the open. Only an explicit No shows a
                // notification; other results return silently.
                if (result != belreren.Controls.MessageBox.MsgBoxResult.Ok)
                {
                    if (result == belreren.Controls.MessageBox.MsgBoxResult.No)
                        NotificationMessage = ResourceStringLoader.LookupString(1152004254);
                    return;
                }
            }
            if (title.Any())
                NotificationMessage = ResourceStringLoader.LookupString(1152006090) + title;
            if (vodLoadCancel != null && !vodLoadCancel.IsCancellationRequested)
            {
                vodLoadCancel.Cancel();
                vodLoadCancel = null;
            }
            // Fresh sources are created on every call. Handlers read them through the page fields,
            // not captured tokens.
            vodLoadCancel = new CancellationTokenSource();
            liveLoadCancel = new CancellationTokenSource();
            loadContext.Dialog = new PleaseWait();
            // The dialog's Cancel cancels both sources and pops the wait page.
            loadContext.Dialog.CancelClick += loadContext.OnCancelClick;
            PushPage(loadContext.Dialog);
            VodColumn.Visibility = Visibility.Collapsed;
            // The task is started with the vod token. If Cancel was clicked before it was
            // scheduled, the load never runs.
            await Task.Run(new Func<Task>(loadContext.LoadPlaylistAsync), vodLoadCancel.Token);
        }
        private async void OnPlayerEnded(object sender, EventArgs e)
        {
            // The media reload finishes on the UI thread before the progress timer restarts.
            await DispatcherHelper.RunAsyncOnUI(OnMediaLoaded);
            progressTimer?.Start();
            AutoPlayAndLoadTracks();
        }

        private sealed partial class ClipboardWaitState
        {
            public LoadChannelsContext Controller;
            public PleaseWait PleaseWait;
            internal void ResolveSubtitle()
            {
                // SourceKind 1 means Url already holds a local path. Any other kind is downloaded
                // as text.
                string content = Controller.SourceKind == 1 ? Controller.Url : UpdateChecker.DownloadText(Controller.Url);
                if (content.Any())
                {
                    SubtitleApplyContext subtitle = new SubtitleApplyContext();
                    subtitle.Context = this;
                    subtitle.FilePath = null;
                    if (Controller.SourceKind != 1)
                    {
                        // The downloaded text is saved next to the executable as a fixed prefix
                        // plus Name. Writing to the same name again overwrites it.
                        subtitle.FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStringLoader.LookupString(1152004101) + Controller.Name);
                        File.WriteAllText(subtitle.FilePath, content);
                    }
                    else if (File.Exists(content))
                    {
                        subtitle.FilePath = content;
                    }
                    if (subtitle.FilePath.Any())
                        DispatcherHelper.InvokeOnUI(subtitle.ApplySubtitle);
                }
                // The wait page is closed even when nothing was loaded or applied.
                DispatcherHelper.InvokeOnUI(FinishLoading);
            }
            internal void FinishLoading()
            {
                PleaseWait.IsArcsActive = false;
                Controller.Owner.PopPage();
            }
        }
        private sealed class EpgPopupContext
        {
            public MagEpgItem Item;
            public PlayerPage Page;
            internal void Show()
            {
                // A null item clears the guide and hides it.
                Page.GuideView.EpgSource = Item;
                Page.GuideView.Visibility = Item != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        private sealed class XtreamCategoryContext
        {
            public int Index;
            public XtreamCategory Category;
            public CategoryLoader Owner;
            internal void AddEntry()
            {
                // Xtream categories map name and id from category_name and category_id into a VOD
                // entry.
                Owner.CategoryRegistry.Owner.vodItems.Add(new M3UEntry(Index, Category.category_name, null, null, Owner.StartOffset, Category.category_id.ToString(), null, null, 0, UrlTypeEnum.Vod));
            }
        }
        private sealed class DeviceContext
        {
            public string SelectedName;
            public PlayerPage Owner;
            internal void AddAudioDevice(libmpv.Player.AudioDevice.AudioDeviceEntry device)
            {
                // Devices without a name are skipped.
                if (device.name.Any())
                {
                    MenuItem item = new MenuItem { Header = device.description, Uid = device.name.TrimFast() };
                    // The check compares against the untrimmed name, while Uid stores the trimmed
                    // one.
                    if (SelectedName.EqualsFast(device.name))
                        item.IsChecked = true;
                    item.Click += Owner.OnAudioDeviceMenuClick;
                    Owner.CopyUrlMenuItem.Items.Add(item);
                }
            }
        }
        private sealed class PlaylistRefreshContext2
        {
            public PlaylistData Playlist;
            public LoadEntryContext Owner;
            internal async Task RefreshAsync()
            {
                // The short delay yields before the list is touched.
                await Task.Delay(5);
                if (Playlist?.Entry != null && Playlist.Entry.Count > 0)
                {
                    Owner.Owner.LiveColumn.Visibility = !Owner.Owner.GetIsPlaylistBusy() ? Visibility.Collapsed : Visibility.Visible;
                    Owner.Owner.liveItems.ReplaceRange(Playlist.Entry, Owner.Owner.vodLoadCancel.Token);
                }
                // The wait view is dismissed whether or not any entries arrived, unless a cancel
                // has already popped it.
                if (Owner.WaitPage.IsArcsActive)
                {
                    Owner.WaitPage.IsArcsActive = false;
                    Owner.Owner.PopPage();
                }
                // The playlist panel is slid in only when the header is not visible.
                if (Owner.Owner.HeaderGrid.Visibility != Visibility.Visible)
                    Owner.Owner.SlidePlaylistPanel();
            }
        }
        private sealed class KeyValueMenuContext
        {
            public string SelectedValue;
            public PlayerPage Page;
            internal void AddMenuItem(KeyValuePair<string, string> pair)
            {
                if (pair.Key.Any())
                {
                    MenuItem item = new MenuItem { Header = pair.Key };
                    // The menu shows the key, but the checked state compares the value.
                    if (SelectedValue == pair.Value)
                        item.IsChecked = true;
                    item.Click += Page.OnCategoryMenuClick;
                    Page.FavoriteMenuItem.Items.Add(item);
                }
            }
        }
        private sealed class EpgSelectionContext
        {
            public long Time;
            internal bool IsInRange(MagEpgItem item)
            {
                // The range is half-open. With start 100 and stop 200, Time 100 matches and Time
                // 200 does not, so adjacent programmes never both match.
                return item.start_timestamp <= Time && item.stop_timestamp > Time;
            }
        }
        private sealed class SubtitleApplyContext
        {
            public string FilePath;
            public ClipboardWaitState Context;
            internal void ApplySubtitle()
            {
                // The current subtitle is removed before the new file is added, so the two are not
                // stacked.
                Context.Controller.Owner.mpvPlayer.RemoveSubtitle();
                Context.Controller.Owner.mpvPlayer.AddSubtitle(FilePath);
                Context.Controller.Owner.NotificationMessage = ResourceStringLoader.LookupString(1152004214) + Context.Controller.Url.SafeFileName();
            }
        }
        private sealed partial class LiveSourceLoader
        {
            public PlayerPage Page;
            public IList Categories;
            internal async Task LoadCategoriesAsync()
            {
                CategoryLoader2 loader = new CategoryLoader2();
                loader.Genres = this;
                loader.Progress = belreren.MainWindow.ConfigMng.Instance.LogoSize;
                if (Page.GetPortalType() == PortalType.UserPass)
                    await AsyncEnumerableExtensions.ForEachAsync<XtreamCategory>(Categories, new Func<XtreamCategory, int, Task>(loader.ShowCategoryAsync), 1, default(CancellationToken));
                else
                    await AsyncEnumerableExtensions.ForEachAsync<MagGenre>(Categories, new Func<MagGenre, int, Task>(loader.ShowGenreAsync), 1, default(CancellationToken));
                // Send priority runs the completion ahead of other queued UI work.
                DispatcherHelper.InvokeOnUI(OnCategoriesLoaded, DispatcherPriority.Send);
            }
            internal void OnCategoriesLoaded()
            {
                Page.liveEntries = Page.liveItems.Count > 0 ? new List<M3UEntry>(Page.liveItems) : new List<M3UEntry>();
                Page.LiveMoreButton.IsEnabled = true;
            }
        }
        private sealed class MagCategoryContext
        {
            public int Index;
            public MagCategory Category;
            public CategoryLoader Owner;
            internal void AddEntry()
            {
                // Mag categories use title and id, with the same entry layout as the Xtream case.
                Owner.CategoryRegistry.Owner.vodItems.Add(new M3UEntry(Index, Category.title, null, null, Owner.StartOffset, Category.id.ToString(), null, null, 0, UrlTypeEnum.Vod));
            }
        }
        private sealed class FrameTransitionContext
        {
            public PlayerPage Page;
            public FrameworkElement Element;
            internal void HandleClick(object sender, EventArgs e)
            {
                Page.RemoveOverlay(Element);
            }
        }
        private sealed class PlaylistLoadContext
        {
            public PlayerPage Page;
            public PleaseWait Dialog;
            public string Credentials;
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                if (Page.vodLoadCancel != null && !Page.vodLoadCancel.IsCancellationRequested)
                    Page.vodLoadCancel.Cancel();
                if (Page.liveLoadCancel != null && !Page.liveLoadCancel.IsCancellationRequested)
                    Page.liveLoadCancel.Cancel();
                DispatcherHelper.CheckBeginInvokeOnUI(CancelLoading);
            }
            internal void CancelLoading()
            {
                Dialog.IsArcsActive = false;
                Page.PopPage();
            }
            internal async Task LoadPlaylistAsync()
            {
                PlaylistFetchContext fetchContext = new PlaylistFetchContext();
                fetchContext.Owner = this;
                var vodCancel = Page.vodLoadCancel;
                if (Page.GetPortalType() == PortalType.UserPass)
                    fetchContext.PlaylistData = await ServiceLocator.GetXtreamClient().GetXtreamPlaylistAsync(Credentials, Page.vodLoadCancel.Token);
                else
                    fetchContext.PlaylistData = await ServiceLocator.GetMagClient().GetMagPlaylistAsync(Credentials, Page.vodLoadCancel.Token);
                // The refresh runs on the UI thread at Send priority, and its returned task is
                // awaited, so the list is filled before the tokens are reset.
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(fetchContext.RefreshAsync, DispatcherPriority.Send);
                // The vod source only guards the first fetch and the list refresh, so it is
                // cancelled and cleared here, unless a later open has replaced it. A later OpenUrl
                // then finds it null.
                if (Page.vodLoadCancel == vodCancel && Page.vodLoadCancel != null && !Page.vodLoadCancel.IsCancellationRequested)
                {
                    Page.vodLoadCancel.Cancel();
                    Page.vodLoadCancel = null;
                }
                // The second stage loads VOD categories under the live token, and only while that
                // token is still live. Otherwise the live source is cancelled and cleared, so no
                // stale source remains.
                if (Page.GetIsPlaylistBusy() && Page.liveLoadCancel != null && !Page.liveLoadCancel.IsCancellationRequested)
                {
                    await Page.LoadPlaylistAsync(UrlTypeEnum.Vod, Page.liveLoadCancel.Token);
                }
                else if (Page.liveLoadCancel != null)
                {
                    if (!Page.liveLoadCancel.IsCancellationRequested)
                        Page.liveLoadCancel.Cancel();
                    Page.liveLoadCancel = null;
                }
            }
        }
        private sealed class TrackMenuContext
        {
            public string SelectedValue;
            public PlayerPage Page;
            internal void AddMenuItem(KeyValuePair<string, string> pair)
            {
                if (pair.Key.Any())
                {
                    MenuItem item = new MenuItem { Header = pair.Key };
                    if (SelectedValue == pair.Value)
                        item.IsChecked = true;
                    item.Click += Page.OnSourceMenuClick;
                    Page.NextMenuItem.Items.Add(item);
                }
            }
        }
        private sealed class FileLoadContext
        {
            public PlayerPage Page;
            public string Value;
            public string Expected;
            internal bool Matches(string value)
            {
                return value == Expected;
            }
        }
        private sealed class ErrorNotificationContext
        {
            public PlayerPage Page;
            public Exception Exception;
            internal void ShowError()
            {
                // The message shows the exception type and message through the format string.
                Page.NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152004197), Exception.GetType(), Exception.Message);
            }
        }
    }
}
