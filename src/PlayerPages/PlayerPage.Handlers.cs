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

    /// <summary>
    /// The screen mode the page starts in (MainWindow.ScreenMode.Browser).
    /// </summary>
    internal static class BufferState
    {
        public const int Waitting = 2;
    }

    public sealed partial class PlayerPage
    {
        private sealed class VodSourceLoader
        {
            public PlayerPage Owner;
            public IList Source;

            internal async Task RunAsync()
            {
                CategoryLoader loader = new CategoryLoader();
                loader.CategoryRegistry = this;
                loader.StartOffset = ConfigMng.Instance.LogoSize;
                if (Owner.GetPortalType() == PortalType.UserPass)
                    await AsyncEnumerableExtensions.ForEachAsync<XtreamCategory>(Source, loader.AddXtreamCategoryAsync, 1, default(CancellationToken));
                else
                    await AsyncEnumerableExtensions.ForEachAsync<MagCategory>(Source, loader.AddMagCategoryAsync, 1, default(CancellationToken));
                DispatcherHelper.InvokeOnUI(CopyEntriesSnapshot, DispatcherPriority.Send);
            }

            internal void CopyEntriesSnapshot()
            {
                Owner.vodEntries = Owner.vodItems.Count > 0 ? new List<M3UEntry>(Owner.vodItems) : new List<M3UEntry>();
                Owner.VodMoreButton.IsEnabled = true;
            }
        }

        private sealed class CategoryLoader
        {
            public double StartOffset;
            public VodSourceLoader CategoryRegistry;

            internal async Task AddXtreamCategoryAsync(XtreamCategory category, int index)
            {
                XtreamCategoryContext context = new XtreamCategoryContext { Owner = this, Index = index, Category = category };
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
            public CategoryLoadContext Context;

            internal void AddEntry()
            {
                Context.Context.Owner.seriesItems.Add(new M3UEntry(Index, Category.title, null, null, Context.Delay, Category.id.ToString(), null, null, 0, UrlTypeEnum.Series));
            }
        }

        private sealed class SubtitleMenuContext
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
            public string Input;
            public PleaseWait WaitPage;

            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                if (Owner.vodLoadCancel != null && !Owner.vodLoadCancel.IsCancellationRequested)
                    Owner.vodLoadCancel.Cancel();
                if (Owner.liveLoadCancel != null && !Owner.liveLoadCancel.IsCancellationRequested)
                    Owner.liveLoadCancel.Cancel();
                DispatcherHelper.CheckBeginInvokeOnUI(CancelLoading);
            }

            internal void CancelLoading()
            {
                WaitPage.IsArcsActive = false;
                Owner.PopPage();
            }

            internal async Task LoadAsync()
            {
                PlaylistRefreshContext2 refresh = new PlaylistRefreshContext2();
                refresh.Owner = this;
                var vodCancel = Owner.vodLoadCancel;
                if (Owner.GetPortalType() == PortalType.UserPass)
                    refresh.Playlist = await ServiceLocator.GetXtreamClient().GetLivePlaylistAsync(Input, Owner.vodLoadCancel.Token);
                else
                    refresh.Playlist = await ServiceLocator.GetMagClient().GetLivePlaylistAsync(Input, Owner.vodLoadCancel.Token);
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(refresh.RefreshAsync, DispatcherPriority.Send);
                // A source that a later open has put in its place is left to that load.
                if (Owner.vodLoadCancel == vodCancel && Owner.vodLoadCancel != null && !Owner.vodLoadCancel.IsCancellationRequested)
                {
                    Owner.vodLoadCancel.Cancel();
                    Owner.vodLoadCancel = null;
                }
                if (Owner.GetIsPlaylistBusy() && Owner.liveLoadCancel != null && !Owner.liveLoadCancel.IsCancellationRequested)
                {
                    await Owner.LoadPlaylistAsync(UrlTypeEnum.Live, Owner.liveLoadCancel.Token);
                }
                else if (Owner.liveLoadCancel != null)
                {
                    if (!Owner.liveLoadCancel.IsCancellationRequested)
                        Owner.liveLoadCancel.Cancel();
                    Owner.liveLoadCancel = null;
                }
            }
        }

        private sealed class LoadedEntriesContext
        {
            public List<M3UEntry> Entries;
            public LoadChannelsContext Parent;

            internal void AddEntries()
            {
                Parent.Owner.liveItems.ReplaceRange(Entries, Parent.Owner.vodLoadCancel.Token);
                Parent.Owner.VodTab.IsEnabled = false;
                Parent.Owner.LiveMoreButton.Visibility = Visibility.Collapsed;
            }
        }

        private void LoadEntryAsync(string id, string title)
        {
            LoadEntryStateMachine stateMachine = default;
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Owner = this;
            stateMachine.UserInput = id;
            stateMachine.SourceName = title;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
        }

        /// <summary>
        /// Reloads the opened account's session behind a wait page that cannot be cancelled.
        /// </summary>
        private void OnPortalSwitchClicked(object sender, RoutedEventArgs e)
        {
            ShowWaitStateMachine stateMachine = default;
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Owner = this;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
        }

        /// <summary>
        /// The second stage of a list load while logos are on: each entry of the list gets its
        /// logo, fetched with the page's user agent.
        /// </summary>
        private async Task LoadPlaylistAsync(UrlTypeEnum urlType, CancellationToken token)
        {
            var items = urlType == UrlTypeEnum.Live ? liveItems : urlType == UrlTypeEnum.Vod ? vodItems : seriesItems;
            var entries = DispatcherHelper.InvokeSynchronouslyOnUI(() => items.ToList(), DispatcherPriority.Send);
            try
            {
                foreach (var entry in entries)
                {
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
        private void loaders_LoadListM3U()
        {
            if (GetPortalType() != PortalType.None)
                SlidePlaylistPanel();
        }

        private void TimerHideConsoleMouse_Tick(object sender, EventArgs e)
        {
            // After 3 s without pointer activity during playback the cursor and the controls hide.
            if (mpvPlayer != null && mpvPlayer.IsPlaying && Cursor != Cursors.None && !BottomGrid.IsMouseOver &&
                HeaderGrid.Visibility != Visibility.Visible && (DateTime.UtcNow - lastPointerTime).TotalSeconds >= 3)
            {
                Cursor = Cursors.None;
                BottomGrid.Opacity = 0;
            }
        }

        private void TimerClockmer_Tick(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            DigitalClock.Hours = now.Hour;
            DigitalClock.Minutes = now.Minute;
            DigitalClock.Seconds = now.Second;
        }

        private void ShowPointer()
        {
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
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                ToggleFullscreen();
        }

        private void Player_VideoMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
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
            progressTimer?.Stop();
            await DispatcherHelper.RunAsyncOnUI(HandlePlaybackError);
        }

        private void PleaseWaitCancelClick(object sender, RoutedEventArgs e)
        {
            if (vodLoadCancel != null && !vodLoadCancel.IsCancellationRequested)
                vodLoadCancel.Cancel();
            ((PleaseWait)sender).IsArcsActive = false;
            PopPage();
        }
    }
}
