/*
 * Handles PlayerPage's media finished and loaded events, the flow that opens a VOD category, and
 * small context classes whose fields carry state into callbacks run on the UI thread or in
 * background tasks. Opening a category cancels earlier loads, may ask for a PIN, and shows a wait
 * page. It then runs PlaylistLoadContext.LoadPlaylistAsync on a worker, which fetches through the
 * Xtream or Mag client by portal type, refreshes the list on the UI, then loads logos. The page's
 * listLoadCancel and logoLoadCancel sources are shared by the opener, the wait page's cancel
 * button and the loader.
 */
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
        /// <summary>
        /// Runs after playback ends. Error handling happens first, then the navigation state
        /// decides whether to replay, advance or do nothing more.
        /// </summary>
        private async void OnMediaFinishedAsync(object sender, EventArgs e)
        {
            // When no play is starting, the timer is stopped before error handling, so the tick
            // does not fire again meanwhile. OnMediaLoadedAsync starts it again.
            if (!GetIsPlayBusy())
            {
                progressTimer?.Stop();
                await DispatcherHelper.RunAsyncOnUI(HandlePlaybackError);
            }
            // RepeatCurrent replays only when an entry is selected. RepeatPlaylist advances
            // whether or not one is. Any other state ends the handler here. Both repeat cases wait
            // 500 ms before switching to the UI thread.
            switch (GetNavigationState())
            {
                case NavigationState.RepeatCurrent:
                    if (GetSelectedEntry() == null)
                        break;
                    await Task.Delay(500);
                    await DispatcherHelper.RunAsyncOnUI(ReplaySelectedEntry);
                    break;
                case NavigationState.RepeatPlaylist:
                    await Task.Delay(500);
                    await DispatcherHelper.RunAsyncOnUI(PlayFollowingEntry);
                    break;
            }
        }
        /// <summary>
        /// Opens a VOD category. The category's entries are fetched on the thread pool while a wait
        /// page is shown. The load context carries the page and category id into that task and into
        /// the cancel button's handler.
        /// </summary>
        private async void OpenVodCategory(string categoryId, string title)
        {
            PlaylistLoadContext loadContext = new PlaylistLoadContext();
            loadContext.Page = this;
            loadContext.CategoryId = categoryId;
            // Any logo load still running from the previous open is stopped before a new one is
            // prepared.
            if (logoLoadCancel != null && !logoLoadCancel.IsCancellationRequested)
            {
                logoLoadCancel.Cancel();
                logoLoadCancel = null;
            }
            // An empty id falls back to a fixed id from resources. That same fallback id is one of
            // the conditions that make the PIN prompt appear below.
            if (loadContext.CategoryId.IsNullOrEmpty())
                loadContext.CategoryId = ResourceStringLoader.LookupString(1152005098);
            // Any typed filter text is cleared before the new list is loaded.
            if (FilterText.Any())
                ClearFilter();
            string pin = belreren.MainWindow.ConfigMng.Instance.Pin;
            // A PIN is asked only when one is configured. The category id must also be the default
            // fallback, or the title must contain one of the listed strings, ignoring case.
            if (pin.Any() && (loadContext.CategoryId == ResourceStringLoader.LookupString(1152005098) ||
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
            // The notification is a resource prefix followed by the title. An empty title leaves
            // the current notification as it was.
            if (title.Any())
                NotificationMessage = ResourceStringLoader.LookupString(1152006090) + title;
            // An in-flight list fetch from an earlier open is cancelled before fresh sources are
            // made. The earlier logo source was already cancelled above, so replacing both here
            // leaves no live source from a previous open.
            if (listLoadCancel != null && !listLoadCancel.IsCancellationRequested)
            {
                listLoadCancel.Cancel();
                listLoadCancel = null;
            }
            listLoadCancel = new CancellationTokenSource();
            logoLoadCancel = new CancellationTokenSource();
            loadContext.Dialog = new PleaseWait();
            // Cancel on the wait page cancels both sources and pops the wait page through
            // OnCancelClick.
            loadContext.Dialog.CancelClick += loadContext.OnCancelClick;
            PushPage(loadContext.Dialog);
            VodColumn.Visibility = Visibility.Collapsed;
            // The task is started with the list token. If Cancel was clicked before it was
            // scheduled, the load never runs.
            await Task.Run(loadContext.LoadPlaylistAsync, listLoadCancel.Token);
        }
        /// <summary>
        /// The loaded UI update is awaited before the progress timer restarts. The timer is the one
        /// stopped in OnMediaFinishedAsync. Track selection runs last, after both.
        /// </summary>
        private async void OnMediaLoadedAsync(object sender, EventArgs e)
        {
            await DispatcherHelper.RunAsyncOnUI(OnMediaLoaded);
            progressTimer?.Start();
            AutoPlayAndLoadTracks();
        }

        private sealed partial class ClipboardWaitState
        {
            public LoadChannelsContext Controller;
            public PleaseWait PleaseWait;
            /// <summary>
            /// Gets subtitle text, saves it or locates it as a file, and applies it on the UI
            /// thread. The wait page is closed afterwards.
            /// </summary>
            internal void ResolveSubtitle()
            {
                // When SourceKind is 1, Url itself is taken as the content. For any other value,
                // the text is downloaded from Url.
                string content = Controller.SourceKind == 1 ? Controller.Url : UpdateChecker.DownloadText(Controller.Url);
                if (content.Any())
                {
                    SubtitleApplyContext subtitle = new SubtitleApplyContext();
                    subtitle.Context = this;
                    subtitle.FilePath = null;
                    // Downloaded text is written to the application's base directory under a
                    // resource prefix plus Controller.Name, replacing any file of that name. For
                    // SourceKind 1, the content is used as a path only if a file exists there.
                    // Otherwise FilePath stays null.
                    if (Controller.SourceKind != 1)
                    {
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
                // This is reached whether or not any content was found, so the wait page closes
                // after both outcomes.
                DispatcherHelper.InvokeOnUI(FinishLoading);
            }
            /// <summary>
            /// Must run on the UI thread because it changes the wait page and the page stack.
            /// </summary>
            internal void FinishLoading()
            {
                PleaseWait.IsArcsActive = false;
                Controller.Owner.PopPage();
            }
        }
        /// <summary>
        /// Carries one EPG item into a UI callback that shows it in the page's guide view.
        /// </summary>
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
        /// <summary>
        /// Turns an Xtream category into a VOD list entry at a given index. It uses the category
        /// name, the loader's logo size and the category id as text, with UrlTypeEnum.Vod.
        /// </summary>
        private sealed class XtreamCategoryContext
        {
            public int Index;
            public XtreamCategory Category;
            public VodCategoryLoader Owner;
            internal void AddEntry()
            {
                Owner.SourceLoader.Owner.vodItems.Add(new M3UEntry(Index, Category.category_name, null, null, Owner.LogoSize, Category.category_id.ToString(), null, null, 0, UrlTypeEnum.Vod));
            }
        }
        private sealed class DeviceContext
        {
            public string SelectedName;
            public PlayerPage Owner;
            /// <summary>
            /// Adds one audio output device to the device menu. Devices with an empty name are
            /// skipped.
            /// </summary>
            internal void AddAudioDevice(libmpv.Player.AudioDevice.AudioDeviceEntry device)
            {
                if (device.name.Any())
                {
                    // Uid stores the trimmed name and the header shows the description. The
                    // checked mark compares SelectedName with the untrimmed name.
                    MenuItem item = new MenuItem { Header = device.description, Uid = device.name.TrimFast() };
                    if (SelectedName.EqualsFast(device.name))
                        item.IsChecked = true;
                    item.Click += Owner.OnAudioDeviceMenuClick;
                    Owner.AudioDeviceMenuItem.Items.Add(item);
                }
            }
        }
        private sealed class LivePlaylistRefreshContext
        {
            public PlaylistData Playlist;
            public LoadEntryContext Owner;
            /// <summary>
            /// Fills the live list from a fetched playlist, closes the wait page and makes sure the
            /// playlist panel is shown.
            /// </summary>
            internal async Task RefreshAsync()
            {
                await Task.Delay(5);
                // A null playlist or an empty entry list leaves the live items unchanged. The wait
                // page and panel steps still run.
                if (Playlist?.Entry != null && Playlist.Entry.Count > 0)
                {
                    // The live column is shown only when logos are enabled.
                    Owner.Owner.LiveColumn.Visibility = !Owner.Owner.GetShowLogos() ? Visibility.Collapsed : Visibility.Visible;
                    Owner.Owner.liveItems.ReplaceRange(Playlist.Entry, Owner.Owner.listLoadCancel.Token);
                }
                // The wait view is dismissed whether or not any entries arrived, unless a cancel
                // has already popped it.
                if (Owner.WaitPage.IsArcsActive)
                {
                    Owner.WaitPage.IsArcsActive = false;
                    Owner.Owner.PopPage();
                }
                // The playlist panel is slid in only when it is not already visible.
                if (Owner.Owner.PlaylistGrid.Visibility != Visibility.Visible)
                    Owner.Owner.SlidePlaylistPanel();
            }
        }
        private sealed class AudioTrackItemContext
        {
            public string SelectedValue;
            public PlayerPage Page;
            /// <summary>
            /// Adds one audio track to the menu, with the pair's key as the header. The item is
            /// checked when the pair's value equals SelectedValue. Pairs with an empty key are
            /// skipped.
            /// </summary>
            internal void AddMenuItem(KeyValuePair<string, string> pair)
            {
                if (pair.Key.Any())
                {
                    MenuItem item = new MenuItem { Header = pair.Key };
                    if (SelectedValue == pair.Value)
                        item.IsChecked = true;
                    item.Click += Page.OnAudioTrackMenuClick;
                    Page.AudioTrackMenuItem.Items.Add(item);
                }
            }
        }
        private sealed class EpgSelectionContext
        {
            public long Time;
            internal bool IsInRange(MagEpgItem item)
            {
                // Start is inclusive and stop is exclusive. For an item running from 100 to 200,
                // Time 100 matches and Time 200 does not. The next item starting at 200 takes that
                // instant, so adjacent items never both match.
                return item.start_timestamp <= Time && item.stop_timestamp > Time;
            }
        }
        private sealed class SubtitleApplyContext
        {
            public string FilePath;
            public ClipboardWaitState Context;
            /// <summary>
            /// The current subtitle is removed before the new file is added. The notification shows
            /// a resource prefix plus the file name taken from Url.
            /// </summary>
            internal void ApplySubtitle()
            {
                Context.Controller.Owner.mpvPlayer.RemoveSubtitle();
                Context.Controller.Owner.mpvPlayer.AddSubtitle(FilePath);
                Context.Controller.Owner.NotificationMessage = ResourceStringLoader.LookupString(1152004214) + Context.Controller.Url.SafeFileName();
            }
        }
        private sealed partial class LiveSourceLoader
        {
            public PlayerPage Page;
            public IList Categories;
            /// <summary>
            /// Handles each category by portal type. Xtream portals read items as XtreamCategory,
            /// others as MagGenre, and each item goes to the loader with its index. The completion
            /// step is queued on the UI thread at Send priority once all items are done.
            /// </summary>
            internal async Task LoadCategoriesAsync()
            {
                LiveCategoryLoader loader = new LiveCategoryLoader();
                loader.SourceLoader = this;
                loader.LogoSize = belreren.MainWindow.ConfigMng.Instance.LogoSize;
                if (Page.GetPortalType() == PortalType.UserPass)
                    await AsyncEnumerableExtensions.ForEachAsync<XtreamCategory>(Categories, new Func<XtreamCategory, int, Task>(loader.ShowCategoryAsync), 1, default(CancellationToken));
                else
                    await AsyncEnumerableExtensions.ForEachAsync<MagGenre>(Categories, new Func<MagGenre, int, Task>(loader.ShowGenreAsync), 1, default(CancellationToken));
                DispatcherHelper.InvokeOnUI(OnCategoriesLoaded, DispatcherPriority.Send);
            }
            internal void OnCategoriesLoaded()
            {
                // liveEntries becomes a separate copy of the live items as they stand now, or an
                // empty list. The "more" button is enabled only after that copy exists.
                Page.liveEntries = Page.liveItems.Count > 0 ? new List<M3UEntry>(Page.liveItems) : new List<M3UEntry>();
                Page.LiveMoreButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// Same shape as XtreamCategoryContext, but for a Mag category. It uses the category's
        /// title and its id as text.
        /// </summary>
        private sealed class MagCategoryContext
        {
            public int Index;
            public MagCategory Category;
            public VodCategoryLoader Owner;
            internal void AddEntry()
            {
                Owner.SourceLoader.Owner.vodItems.Add(new M3UEntry(Index, Category.title, null, null, Owner.LogoSize, Category.id.ToString(), null, null, 0, UrlTypeEnum.Vod));
            }
        }
        private sealed class FrameTransitionContext
        {
            public PlayerPage Page;
            public FrameworkElement Element;
            internal void HandleClick(object sender, EventArgs e)
            {
                // The clicked element's own overlay is removed. The sender and event args are not
                // used.
                Page.RemoveOverlay(Element);
            }
        }
        private sealed class PlaylistLoadContext
        {
            public PlayerPage Page;
            public PleaseWait Dialog;
            public string CategoryId;
            /// <summary>
            /// Cancels both sources but leaves them set. Only LoadPlaylistAsync or a later open
            /// clears them. Popping the wait page is marshalled onto the UI thread.
            /// </summary>
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                if (Page.listLoadCancel != null && !Page.listLoadCancel.IsCancellationRequested)
                    Page.listLoadCancel.Cancel();
                if (Page.logoLoadCancel != null && !Page.logoLoadCancel.IsCancellationRequested)
                    Page.logoLoadCancel.Cancel();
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
                // The source is captured at start so that, after the refresh, the loader can tell
                // whether a later open has replaced it.
                var listCancel = Page.listLoadCancel;
                if (Page.GetPortalType() == PortalType.UserPass)
                    fetchContext.PlaylistData = await ServiceLocator.GetXtreamClient().GetXtreamPlaylistAsync(CategoryId, Page.listLoadCancel.Token);
                else
                    fetchContext.PlaylistData = await ServiceLocator.GetMagClient().GetMagPlaylistAsync(CategoryId, Page.listLoadCancel.Token);
                // The refresh is started on the UI thread at Send priority, and its returned task
                // is awaited here. The list is therefore filled before the list source is released
                // and logos load.
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(fetchContext.RefreshAsync, DispatcherPriority.Send);
                // The list source only guards the first fetch and the list refresh, so it is
                // cancelled and cleared here, unless a later open has replaced it. A later OpenVodCategory
                // then finds it null.
                if (Page.listLoadCancel == listCancel && Page.listLoadCancel != null && !Page.listLoadCancel.IsCancellationRequested)
                {
                    Page.listLoadCancel.Cancel();
                    Page.listLoadCancel = null;
                }
                // The second stage loads the list's logos under the logo token, and only while that
                // token is still live. Otherwise the logo source is cancelled and cleared, so no
                // stale source remains.
                if (Page.GetShowLogos() && Page.logoLoadCancel != null && !Page.logoLoadCancel.IsCancellationRequested)
                {
                    await Page.LoadLogosAsync(UrlTypeEnum.Vod, Page.logoLoadCancel.Token);
                }
                else if (Page.logoLoadCancel != null)
                {
                    if (!Page.logoLoadCancel.IsCancellationRequested)
                        Page.logoLoadCancel.Cancel();
                    Page.logoLoadCancel = null;
                }
            }
        }
        private sealed class SubtitleTrackItemContext
        {
            public string SelectedValue;
            public PlayerPage Page;
            /// <summary>
            /// Adds one subtitle track to the subtitle menu by the same rules as the audio track
            /// menu. The key is the header, a value equal to SelectedValue is checked, and empty
            /// keys are skipped.
            /// </summary>
            internal void AddMenuItem(KeyValuePair<string, string> pair)
            {
                if (pair.Key.Any())
                {
                    MenuItem item = new MenuItem { Header = pair.Key };
                    if (SelectedValue == pair.Value)
                        item.IsChecked = true;
                    item.Click += Page.OnSubtitleTrackMenuClick;
                    Page.SubtitleTrackMenuItem.Items.Add(item);
                }
            }
        }
        private sealed class FileLoadContext
        {
            public PlayerPage Page;
            public string Value;
            public string Expected;
            /// <summary>
            /// Uses string equality. Values match only when they are equal character for character,
            /// and null matches only a null Expected.
            /// </summary>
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
                // The resource string is formatted with the exception's type as the first argument
                // and its message as the second.
                Page.NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152004197), Exception.GetType(), Exception.Message);
            }
        }
    }
}
