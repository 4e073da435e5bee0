using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.Player;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using static belreren.MainWindow;

namespace PlayerPages
{
    /// <summary>
    /// What happens when an entry ends, one state per RepeatMode: nothing, the next entry, or the
    /// same entry again.
    /// </summary>
    public enum NavigationState
    {
        None = 0,
        RepeatPlaylist = 1,
        RepeatCurrent = 2
    }

    public sealed partial class PlayerPage
    {
        private sealed class VodSourceLoader
        {
            public PlayerPage Owner;
            public IList Source;

            /// <summary>
            /// Adds the VOD categories one awaited UI call at a time, then snapshots them for the
            /// More button.
            /// </summary>
            internal async Task RunAsync()
            {
                VodCategoryLoader loader = new VodCategoryLoader();
                loader.SourceLoader = this;
                loader.LogoSize = ConfigMng.Instance.LogoSize;
                if (Owner.GetPortalType() == PortalType.UserPass)
                    await AsyncEnumerableExtensions.ForEachAsync<XtreamCategory>(Source, loader.AddXtreamCategoryAsync, 1, default(CancellationToken));
                else
                    await AsyncEnumerableExtensions.ForEachAsync<MagCategory>(Source, loader.AddMagCategoryAsync, 1, default(CancellationToken));
                DispatcherHelper.InvokeOnUI(CopyEntriesSnapshot, DispatcherPriority.Send);
            }

            internal void CopyEntriesSnapshot()
            {
                // The copy keeps vodEntries independent of later changes to vodItems.
                Owner.vodEntries = Owner.vodItems.Count > 0 ? new List<M3UEntry>(Owner.vodItems) : new List<M3UEntry>();
                Owner.VodMoreButton.IsEnabled = true;
            }
        }

        private sealed class VodCategoryLoader
        {
            public double LogoSize;
            public VodSourceLoader SourceLoader;

            internal async Task AddXtreamCategoryAsync(XtreamCategory category, int index)
            {
                XtreamCategoryContext context = new XtreamCategoryContext { Owner = this, Index = index, Category = category };
                // The add is awaited, so the entry is in vodItems before this call returns.
                await DispatcherHelper.RunAsyncOnUI(context.AddEntry, DispatcherPriority.Send);
            }

            internal async Task AddMagCategoryAsync(MagCategory category, int index)
            {
                MagCategoryContext context = new MagCategoryContext { Owner = this, Index = index, Category = category };
                await DispatcherHelper.RunAsyncOnUI(context.AddEntry, DispatcherPriority.Send);
            }
        }

        private sealed class CategoryItemContext
        {
            public int Index;
            public MagCategory Category;
            public SeriesCategoryLoader Loader;

            internal void AddEntry()
            {
                // Same layout as the VOD category entries, but typed as Series.
                Loader.SourceLoader.Owner.seriesItems.Add(new M3UEntry(Index, Category.title, null, null, Loader.LogoSize, Category.id.ToString(), null, null, 0, UrlTypeEnum.Series));
            }
        }

        private sealed class SubtitleTrackMenuContext
        {
            public string TrackName;
            public PlayerPage Page;

            internal void SelectMenuItem(object item)
            {
                // Items that are not a MenuItem, such as separators, are skipped.
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    // Every item is set, so at most the ones whose header equals TrackName stay
                    // checked. Headers must be strings, because the cast throws on any other type.
                    menuItem.IsChecked = (string)menuItem.Header == TrackName;
                }
            }

            internal void ApplySubtitleTrack()
            {
                Page.mpvPlayer.SubtitleTrack = TrackName;
            }
        }

        /// <summary>
        /// Opens a live category: its channels replace the live list.
        /// </summary>
        private sealed class LoadEntryContext
        {
            public PlayerPage Owner;
            public string CategoryId;
            public PleaseWait WaitPage;

            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                if (Owner.listLoadCancel != null && !Owner.listLoadCancel.IsCancellationRequested)
                    Owner.listLoadCancel.Cancel();
                if (Owner.logoLoadCancel != null && !Owner.logoLoadCancel.IsCancellationRequested)
                    Owner.logoLoadCancel.Cancel();
                DispatcherHelper.CheckBeginInvokeOnUI(CancelLoading);
            }

            internal void CancelLoading()
            {
                WaitPage.IsArcsActive = false;
                Owner.PopPage();
            }

            internal async Task LoadAsync()
            {
                LivePlaylistRefreshContext refresh = new LivePlaylistRefreshContext();
                refresh.Owner = this;
                // Captured for the same replacement check as in
                // PlaylistLoadContext.LoadPlaylistAsync.
                var listCancel = Owner.listLoadCancel;
                if (Owner.GetPortalType() == PortalType.UserPass)
                    refresh.Playlist = await ServiceLocator.GetXtreamClient().GetLivePlaylistAsync(CategoryId, Owner.listLoadCancel.Token);
                else
                    refresh.Playlist = await ServiceLocator.GetMagClient().GetLivePlaylistAsync(CategoryId, Owner.listLoadCancel.Token);
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(refresh.RefreshAsync, DispatcherPriority.Send);
                // A source that a later open has put in its place is left to that load.
                if (Owner.listLoadCancel == listCancel && Owner.listLoadCancel != null && !Owner.listLoadCancel.IsCancellationRequested)
                {
                    Owner.listLoadCancel.Cancel();
                    Owner.listLoadCancel = null;
                }
                // Logos load under the logo token only while it is live. Otherwise the source is
                // cancelled and cleared.
                if (Owner.GetShowLogos() && Owner.logoLoadCancel != null && !Owner.logoLoadCancel.IsCancellationRequested)
                {
                    await Owner.LoadLogosAsync(UrlTypeEnum.Live, Owner.logoLoadCancel.Token);
                }
                else if (Owner.logoLoadCancel != null)
                {
                    if (!Owner.logoLoadCancel.IsCancellationRequested)
                        Owner.logoLoadCancel.Cancel();
                    Owner.logoLoadCancel = null;
                }
            }
        }

        private sealed class LoadedEntriesContext
        {
            public List<M3UEntry> Entries;
            public LoadChannelsContext Parent;

            internal void AddEntries()
            {
                // The list token is read from the field, so listLoadCancel must be non-null here.
                Parent.Owner.liveItems.ReplaceRange(Entries, Parent.Owner.listLoadCancel.Token);
                // A loaded channel list disables the VOD tab and hides the live More button.
                Parent.Owner.VodTab.IsEnabled = false;
                Parent.Owner.LiveMoreButton.Visibility = Visibility.Collapsed;
            }
        }

        private void LoadEntryAsync(string id, string title)
        {
            LoadEntryStateMachine stateMachine = default;
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Owner = this;
            stateMachine.CategoryId = id;
            stateMachine.Title = title;
            // -1 is the not-started state. Start runs the first step synchronously on the calling
            // thread, and because the method is async void, later exceptions go to the
            // synchronization context.
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
        }

        /// <summary>
        /// Reloads the opened account's session behind a wait page that cannot be cancelled.
        /// </summary>
        private void OnPortalSwitchClicked(object sender, RoutedEventArgs e)
        {
            ReloadPortalStateMachine stateMachine = default;
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Owner = this;
            stateMachine.State = -1;
            // Same start pattern as LoadEntryAsync: state -1, with the first step run inline.
            stateMachine.Builder.Start(ref stateMachine);
        }

        /// <summary>
        /// The second stage of a list load while logos are on: each entry of the list gets its
        /// logo, fetched with the page's user agent.
        /// </summary>
        private async Task LoadLogosAsync(UrlTypeEnum urlType, CancellationToken token)
        {
            // Any type other than Live or Vod uses the series list.
            var items = urlType == UrlTypeEnum.Live ? liveItems : urlType == UrlTypeEnum.Vod ? vodItems : seriesItems;
            // The entries are copied on the UI thread, so changes to the list during the loop do
            // not affect it.
            var entries = DispatcherHelper.InvokeSynchronouslyOnUI(() => items.ToList(), DispatcherPriority.Send);
            try
            {
                foreach (var entry in entries)
                {
                    // Checked before each fetch, so a cancel stops the loop at the next entry.
                    token.ThrowIfCancellationRequested();
                    var logo = await RemoteImageLoader.LoadImageAsync(entry.LogoUrl, userAgent, token);
                    if (logo != null)
                        DispatcherHelper.CheckBeginInvokeOnUI(() => entry.Logo = logo);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// An opened account shows its list at start; the page without an account has none.
        /// </summary>
        private void ShowPlaylistAtStart()
        {
            if (GetPortalType() != PortalType.None)
                SlidePlaylistPanel();
        }

        private void OnPointerTimerTick(object sender, EventArgs e)
        {
            // After 3 s without pointer activity during playback the cursor and the controls hide.
            if (mpvPlayer != null && mpvPlayer.IsPlaying && Cursor != Cursors.None && !BottomGrid.IsMouseOver &&
                PlaylistGrid.Visibility != Visibility.Visible && (DateTime.UtcNow - lastPointerTime).TotalSeconds >= 3)
            {
                Cursor = Cursors.None;
                BottomGrid.Opacity = 0;
            }
        }

        private void OnClockTimerTick(object sender, EventArgs e)
        {
            // Local time is used because this is for display.
            var now = DateTime.Now;
            DigitalClock.Hours = now.Hour;
            DigitalClock.Minutes = now.Minute;
            DigitalClock.Seconds = now.Second;
        }

        private void ShowPointer()
        {
            // Every call restarts the idle window, even when the pointer is already visible.
            lastPointerTime = DateTime.UtcNow;
            if (Cursor == Cursors.None)
            {
                Cursor = Cursors.Arrow;
                BottomGrid.Opacity = 1;
            }
        }

        private void Player_VideoMouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowPointer();
            // Every press shows the pointer. Only a left double-click toggles fullscreen.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                ToggleFullscreen();
        }

        private void Player_VideoMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                // The menu is anchored to the video surface and opens on button release.
                PlayerContextMenu.PlacementTarget = Video;
                PlayerContextMenu.IsOpen = true;
            }
        }

        private void Player_VideoMouseMove(object sender, MouseEventArgs e)
        {
            // Only a real move counts, not a repeated event at the same position.
            var position = e.GetPosition(this);
            if (position != lastPointerPosition)
            {
                lastPointerPosition = position;
                ShowPointer();
            }
        }

        private void Player_VideoMouseLeave(object sender, MouseEventArgs e) => ShowPointer();

        private void Player_VideoDragDrop(object sender, DragEventArgs e) => OnFileDrop(sender, e);

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e) => ShowPointer();

        private async void OnPlayerErrorAsync(object sender, MpvErrorEventArgs e)
        {
            Log.Write(e.Message);
            // Unlike the media-finished path, the timer is stopped with no busy check.
            progressTimer?.Stop();
            await DispatcherHelper.RunAsyncOnUI(HandlePlaybackError);
        }

        private void PleaseWaitCancelClick(object sender, RoutedEventArgs e)
        {
            // Only the list source is cancelled here, and the logo source is left running. The
            // sender must be a PleaseWait, or the cast throws.
            if (listLoadCancel != null && !listLoadCancel.IsCancellationRequested)
                listLoadCancel.Cancel();
            ((PleaseWait)sender).IsArcsActive = false;
            PopPage();
        }
    }
}
