/*
 * Sets up the mpv player and the page's controls when the page loads, then handles most user
 * navigation: overlay pages, tab switches, track and device menus, double-click and play actions,
 * seeking, mute and fullscreen. OnLoaded creates the player only once and keeps it in mpvPlayer,
 * applies saved values from MainWindow.ConfigMng.Instance and attaches every mouse, key and drop
 * handler. The live, VOD and series tabs share listLoadCancel, which stops a running list fill
 * when the tab changes. seriesLevel tracks how deep series browsing has gone; switching to the
 * series tab resets it, and each drill-down raises it. Overlays go through PushPage, PopPage and
 * RemoveOverlay on BufferGrid.
 */
using libmpv.Extensions;
using libmpv.Host.Types;
using libmpv.Player;
using belreren;
using belreren.Helpers;
using belreren.M3U.Models;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
#pragma warning disable CA1416

namespace PlayerPages
{
    public sealed partial class PlayerPage : Page, global::System.ComponentModel.INotifyPropertyChanged, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// The video surface stays hidden and notifications collapsed while the player and controls
        /// are configured; both are shown again near the end, after the handlers are attached.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            PlayMenuItem.IsEnabled = false;
            Video.Visibility = Visibility.Hidden;
            Notifications.Visibility = Visibility.Collapsed;
            // The player is built only when none exists, so a later load reuses it with its state.
            // The OSD settings, config file and scripts are still applied on every load.
            if(mpvPlayer == null) mpvPlayer = new libmpv.Player.MpvPlayer
            {
                Loop = false, Volume = (int)MainWindow.ConfigMng.Instance.Volume,
                AutoPlay = true, KeepOpen = libmpv.Player.Keepopen.KeepOpen.Yes
            };
            mpvPlayer.OsdFontSize = 25L;
            mpvPlayer.OsdColor = ResourceStringLoader.LookupString(1152005514);
            mpvPlayer.OsdBorderSize = 2L;
            mpvPlayer.OsdBorderColor = ResourceStringLoader.LookupString(1152005626);
            // The config and script paths are resolved against the application's base directory,
            // not the working directory, so they stay the same wherever the program is started
            // from.
            var config = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStringLoader.LookupString(1152005610));
            mpvPlayer.LoadConfig(config);
            var scripts = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStringLoader.LookupString(1152005595));
            mpvPlayer.LoadScripts(scripts);
            Video.Player = mpvPlayer;
            var audioDevices = mpvPlayer.AudioDeviceList();
            AudioDeviceMenuItem.IsEnabled = false;
            // With a null or empty device list, the audio device menu stays disabled and the saved
            // device is neither read nor written.
            if(audioDevices != null && audioDevices.Count > 0)
            {
                var mpvHostDevice = string.Empty;
                // With no saved device, the player's current device is adopted and saved, falling
                // back to a resource string when it is empty. Otherwise the saved device is pushed
                // to the player. Either way mpvHostDevice holds the name that is treated as
                // selected.
                if (StringExtensions.IsNullOrEmpty(MainWindow.ConfigMng.Instance.AudioDevice))
                {
                    mpvHostDevice = mpvPlayer.AudioDevice.TrimFast();
                    if(StringExtensions.IsNullOrEmpty(mpvHostDevice)) mpvHostDevice = ResourceStringLoader.LookupString(1152004298);
                    MainWindow.ConfigMng.Instance.AudioDevice = mpvHostDevice;
                }
                else
                {
                    mpvHostDevice = MainWindow.ConfigMng.Instance.AudioDevice.TrimFast();
                    mpvPlayer.AudioDevice = mpvHostDevice;
                }
                // Each device is added to the menu through a DeviceContext that carries the
                // selected name and this page.
                audioDevices.ForEachEnumerable(new DeviceContext { SelectedName = mpvHostDevice, Owner = this }.AddAudioDevice);
                AudioDeviceMenuItem.IsEnabled = true;
            }
            var playlistWidth = MainWindow.ConfigMng.Instance.PlaylistWidth;
            PlaylistGrid.Width = playlistWidth;
            // A negative right margin the same size as the width pushes the playlist outside its
            // column, e.g. width 300 gives a right margin of -300.
            PlaylistGrid.Margin = new Thickness(0, 0, -playlistWidth, 0);
            // Repeat mode 0 means none and 1 means repeat playlist; any other value, negatives
            // included, means repeat current. An exception from the state change or the icon
            // lookup is swallowed so loading continues.
            try
            {
                switch(MainWindow.ConfigMng.Instance.RepeatMode)
                {
                    case 0:
                        SetNavigationState(NavigationState.None);
                        RepeatModeIcon.Data = GetResource<Geometry>(ResourceStringLoader.LookupString(1152004465));
                        break;
                    case 1:
                        SetNavigationState(NavigationState.RepeatPlaylist);
                        RepeatModeIcon.Data = GetResource<Geometry>(ResourceStringLoader.LookupString(1152004458));
                        break;
                    default:
                        SetNavigationState(NavigationState.RepeatCurrent);
                        RepeatModeIcon.Data = GetResource<Geometry>(ResourceStringLoader.LookupString(1152004419));
                        break;
                }
            }
            catch
            {
            }
            
            lastPointerPosition = new Point(0, 0);
            Video.VideoMouseDown += Player_VideoMouseDown;
            Video.VideoMouseUp += Player_VideoMouseUp;
            // Taken as the starting point for the pointer check that the 500 ms timer runs.
            lastPointerTime = DateTime.UtcNow;
            Video.VideoMouseMove += Player_VideoMouseMove;
            Video.VideoMouseLeave += Player_VideoMouseLeave;
            
            // The pointer timer runs at background priority every 500 ms, so pointer checks yield
            // to input and rendering.
            pointerTimer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(500),
                IsEnabled = true
            };
            pointerTimer.Tick += OnPointerTimerTick;
            pointerTimer.Start();
            
            // The clock timer is created disabled and starts only when the digital clock is
            // enabled. The clock is first seeded with the local time so it does not show zeros
            // until the first tick.
            clockTimer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(1),
                IsEnabled = false
            };
            clockTimer.Tick += OnClockTimerTick;
            if(MainWindow.ConfigMng.Instance.IsDigitalClock)
            {
                var now = DateTime.Now;
                DigitalClock.Hours = now.Hour;
                DigitalClock.Minutes = now.Minute;
                DigitalClock.Seconds = now.Second;
                var sb = GetResource<Storyboard>(ResourceStringLoader.LookupString(1152005581));
                // A clone of the storyboard resource is started, so the clock gets its own
                // instance and the shared resource itself is never begun.
                sb.Clone().Begin(DigitalClock);
                clockTimer.Start();
            }         
            // Alignment 0 is top right, 1 bottom right, 2 top left and 3 bottom left. Bottom
            // corners keep 110 from the bottom edge, against 50 from the top. Any other value
            // leaves the designer alignment as it is.
            var alignClock = MainWindow.ConfigMng.Instance.DigitalClockAlignment;
            switch(alignClock)
            {
                case 0:
                    DigitalClock.HorizontalAlignment = HorizontalAlignment.Right;
                    DigitalClock.VerticalAlignment = VerticalAlignment.Top;
                    DigitalClock.Margin = new Thickness(0, 50, 50, 0);
                    break;
                case 1:
                    DigitalClock.HorizontalAlignment = HorizontalAlignment.Right;
                    DigitalClock.VerticalAlignment = VerticalAlignment.Bottom;
                    DigitalClock.Margin = new Thickness(0, 0, 50, 110);
                    break;
                case 2:
                    DigitalClock.HorizontalAlignment = HorizontalAlignment.Left;
                    DigitalClock.VerticalAlignment = VerticalAlignment.Top;
                    DigitalClock.Margin = new Thickness(50, 50, 0, 0);
                    break;
                case 3:
                    DigitalClock.HorizontalAlignment = HorizontalAlignment.Left;
                    DigitalClock.VerticalAlignment = VerticalAlignment.Bottom;
                    DigitalClock.Margin = new Thickness(50, 0, 0, 110);
                    break;
                }
            var cxtMenu = DigitalClock.ContextMenu;
            // The same value indexes the clock's context menu, so its first four items must follow
            // the 0 to 3 order above. Values outside that range check no item.
            if(cxtMenu != null && alignClock >= 0 && alignClock < 4)
            {
                ((MenuItem)cxtMenu.Items[alignClock]).IsChecked = true;
            }
            Video.Visibility = Visibility.Visible;
            PlaylistGrid.Visibility = Visibility.Collapsed;
            ShowPlaylistAtStart();
            Notifications.Visibility = Visibility.Visible;
            LiveGrid.MouseDoubleClick += OnLiveDoubleClick;
            VodGrid.MouseDoubleClick += OnVodDoubleClick;
            SeriesGrid.MouseDoubleClick += OnSeriesDoubleClick;
            // The three grids and the video share one key handler through preview events, so keys
            // reach it before the focused control consumes them.
            LiveGrid.PreviewKeyDown += OnKeyDownAsync;
            VodGrid.PreviewKeyDown += OnKeyDownAsync;
            SeriesGrid.PreviewKeyDown += OnKeyDownAsync;
            Video.VideoPreviewKeyDown += OnKeyDownAsync;
            Video.VideoDragDrop += Player_VideoDragDrop;
            this.PreviewMouseWheel += OnPreviewMouseWheel;
            Video.VideoMouseWheel += OnVideoMouseWheel;
            // Files can be dropped on the page and on the live grid; both use the same drag-enter
            // and drop handlers.
            AllowDrop = true;
            Drop += OnFileDrop;
            DragEnter += OnDragEnter;
            LiveGrid.AllowDrop = true;
            LiveGrid.Drop += OnFileDrop;
            LiveGrid.DragEnter += OnDragEnter;
            BrightnessSlider.Value = MainWindow.ConfigMng.Instance.Brightness;
            ContrastSlider.Value = MainWindow.ConfigMng.Instance.Contrast;
            SaturationSlider.Value = MainWindow.ConfigMng.Instance.Saturation;
            HueSlider.Value = MainWindow.ConfigMng.Instance.Hue;
            // The first aspect-ratio item is marked checked. An exception, for example from an
            // empty item list, is swallowed.
            try
            {
                ((MenuItem)AspectRatioMenuItem.Items[0]).IsChecked = true;
            }
            catch
            {
            }
            MainWindow.DisableScreenSaver();
            MainWindow.HideContent();
            // The page becomes its own focus scope and takes logical focus, so the page itself is
            // focused once loading ends.
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }
        /// <summary>
        /// Each wheel event changes the volume by exactly 5, whatever the delta's size; 120 or 240
        /// from volume 50 both give 55. Any limits on the result are left to the VolumePlayer
        /// setter.
        /// </summary>
        private void OnVideoMouseWheel(object sender, MouseWheelDeltaEventArgs e)
        {
            // Wheel events over the playlist, subtitle overlay, keyboard control or guide are
            // ignored here, so those panels can use the wheel themselves.
            if(!PlaylistGrid.IsMouseOver && !SubtitleOverlay.IsMouseOver && !KeyboardControl.IsMouseOver && !GuideChannelView.IsMouseOver)
            {
                VolumePlayer = e.Delta > 0 ? VolumePlayer + 5 : VolumePlayer - 5;
            }
        }
        /// <summary>
        /// Adds a page as an overlay frame on top of BufferGrid; the frame starts transparent and
        /// fadeInStoryboard animates it in.
        /// </summary>
        public void PushPage(Page p)
        {
            var f = new Frame();
            // Spanning two rows makes the frame cover both rows of the grid it is placed in.
            Grid.SetRowSpan(f, 2);
            f.Opacity = 0;
            f.Content = p;
            // Each push clones the fade-in storyboard, so frames fading in at the same time do not
            // share one animation instance.
            var sb = fadeInStoryboard.Clone();
            BufferGrid.Visibility = Visibility.Visible;
            BufferGrid.Children.Add(f);
            sb.Begin(f);
        }
        /// <summary>
        /// Only the last child added to BufferGrid is faded out. It is removed when the fade
        /// completes, not right away. With no overlay, or a last child that is not a
        /// FrameworkElement, only focus moves back to PageRoot. Exceptions are swallowed.
        /// </summary>
        public void PopPage()
        {
            try
            {
                if(BufferGrid.Children.Count > 0)
                {
                    var ui = BufferGrid.Children[BufferGrid.Children.Count - 1];
                    var f = ui as FrameworkElement;
                    if(f != null)
                    {
                        var sb = fadeOutStoryboard.Clone();
                        // The frame is captured in the lambda, so the frame that was animated is
                        // the one removed, even if other overlays are pushed before the fade ends.
                        sb.Completed += (_, __) => RemoveOverlay(f);
                        sb.Begin(f);
                    }
                }
                PageRoot.Focus();
            }
            catch
            {
            }
        }       
        private void RemoveOverlay(UIElement f)
        {
            BufferGrid.Children.Remove(f);
            // BufferGrid is collapsed once no overlay remains in it.
            if (BufferGrid.Children.Count == 0)
                BufferGrid.Visibility = Visibility.Collapsed;
            // Focus returns to PageRoot after every removal, so keys reach the page again once an
            // overlay is gone.
            PageRoot.Focus();
        }
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file drops show the copy cursor; any other payload shows none, so the drop is
            // refused.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }
        private void OnFileDrop(object sender, DragEventArgs e)
        {
            if(mpvPlayer != null && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // The as cast yields null for any payload that is not a string array;
                // LoadDroppedFiles ignores null and empty arrays.
                var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
                // Handled, so a drop on the live grid does not bubble to the page and load twice.
                e.Handled = true;
                LoadDroppedFiles(paths);
            }
        }
        private void LoadDroppedFiles(string[] paths)
        {
            if(paths != null && paths.Length > 0)
            {
                // Each path is opened through OpenFileByExtension with its index. liveItems.Count
                // + 1 is read once before any file is opened, so it is 11 when ten live items are
                // listed.
                paths.ForEachEnumerable((p, idx) => OpenFileByExtension(p, idx), liveItems.Count + 1);
            }
        }
        /// <summary>
        /// Any fill still running is cancelled first, so it cannot keep adding items into the list
        /// being rebuilt. The selected tab's collection is then cleared and refilled from its
        /// source entries under a new token. A null or empty source leaves that collection and
        /// listLoadCancel untouched.
        /// </summary>
        private void OnTabSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (listLoadCancel != null && !listLoadCancel.IsCancellationRequested)
            {
                listLoadCancel.Cancel();
                listLoadCancel = null;
            }

            // The filter is cleared only when it holds text, so switching tabs always starts with
            // an unfiltered list.
            if (StringExtensions.Any(FilterText)) ClearFilter();

            if (LiveTab.IsSelected)
            {
                if (liveEntries != null && liveEntries.Count > 0)
                {
                    LiveColumn.Visibility = Visibility.Collapsed;
                    listLoadCancel = new CancellationTokenSource();
                    liveItems.Clear();
                    liveItems.ReplaceRange(liveEntries, listLoadCancel.Token);
                }
            }
            else if (VodTab.IsSelected)
            {
                if (vodEntries != null && vodEntries.Count > 0)
                {
                    VodColumn.Visibility = Visibility.Collapsed;
                    listLoadCancel = new CancellationTokenSource();
                    vodItems.Clear();
                    vodItems.ReplaceRange(vodEntries, listLoadCancel.Token);
                }
            }
            else if (SeriesTab.IsSelected)
            {
                if (seriesEntries != null && seriesEntries.Count > 0)
                {
                    SeriesColumn.Visibility = Visibility.Collapsed;
                    // Switching to series resets the series level used by the series double-click
                    // and play paths.
                    seriesLevel = 1;
                    listLoadCancel = new CancellationTokenSource();
                    seriesItems.Clear();
                    seriesItems.ReplaceRange(seriesEntries, listLoadCancel.Token);
                }
            }
        }
        private void OnVideoTrackMenuClick(object sender, RoutedEventArgs e)
        {
            // The direct cast throws for a sender that is not a MenuItem; the null check covers
            // only a null sender. Clicking the track that is already checked does nothing.
            var menuItem = (MenuItem)sender;
            if(menuItem == null || menuItem.IsChecked) return;
            var group = new VideoTrackMenuContext { Page = this, TrackName = (string)menuItem.Header };
            // Every item in the video track menu is passed to the context first, so the check
            // marks are updated before the track change is queued on the UI dispatcher.
            AsyncEnumerableExtensions.ForEachEnumerable(VideoTrackMenuItem.Items, group.SelectMenuItem);
            DispatcherHelper.CheckBeginInvokeOnUI(group.ApplyVideoTrack);
        }
        private void OnAudioTrackMenuClick(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            if(menuItem == null || menuItem.IsChecked) return;
            var category = new AudioTrackMenuContext { Page = this, TrackName = (string)menuItem.Header };
            AsyncEnumerableExtensions.ForEachEnumerable(AudioTrackMenuItem.Items, category.SelectMenuItem);
            DispatcherHelper.CheckBeginInvokeOnUI(category.ApplyAudioTrack);
        }
        private void OnAudioDeviceMenuClick(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            if(menuItem == null || menuItem.IsChecked) return;
            // The device is identified by the item's Uid rather than its header. It is saved to
            // config before the change is applied to the player.
            var device = new AudioDeviceContext { Owner = this, DeviceId = menuItem.Uid };
            AsyncEnumerableExtensions.ForEachEnumerable(AudioDeviceMenuItem.Items, device.UpdateMenuCheck);
            MainWindow.ConfigMng.Instance.AudioDevice = device.DeviceId;
            DispatcherHelper.CheckBeginInvokeOnUI(device.ApplyAudioDevice);
        }
        private void OnSubtitleTrackMenuClick(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            if(menuItem == null || menuItem.IsChecked) return;
            var source = new SubtitleTrackMenuContext { Page = this, TrackName = (string)menuItem.Header };
            AsyncEnumerableExtensions.ForEachEnumerable(SubtitleTrackMenuItem.Items, source.SelectMenuItem);
            DispatcherHelper.CheckBeginInvokeOnUI(source.ApplySubtitleTrack);
        }
        private void OnProgressTimerTick(object sender, EventArgs e)
        {
            // Every tick runs UpdatePlaybackState on the UI thread, invoking directly or through
            // the dispatcher as CheckInvokeOnUI chooses.
            DispatcherHelper.CheckInvokeOnUI(UpdatePlaybackState);
        }
        private void OnInfoTimerTick(object sender, EventArgs e)
        {
            DispatcherHelper.CheckInvokeOnUI(ShowMediaInfo);
        }
        private void OnPlaybackResumed(object sender, EventArgs e)
        {
            // Progress ticks run only during playback. The parameterless overload then applies the
            // UI side of the resume through the dispatcher.
            progressTimer?.Start();
            DispatcherHelper.CheckBeginInvokeOnUI(OnPlaybackResumed);
        }
        private void OnPlaybackPaused(object sender, EventArgs e)
        {
            // Stopping the progress timer freezes the slider while paused; the matching
            // parameterless overload handles the UI side.
            progressTimer?.Stop();
            DispatcherHelper.CheckBeginInvokeOnUI(OnPlaybackPaused);
        }
        private void ToggleFullscreen()
        {
            // The info panel is hidden before the window changes mode.
            InfoGrid.Visibility = Visibility.Collapsed;
            // The message is picked from the state before switching; ToggleFullscreenState is then
            // set from the mode SwitchState returns.
            NotificationMessage = !ToggleFullscreenState ? ResourceStringLoader.LookupString(1152010778) : ResourceStringLoader.LookupString(1152010784);
            screenMode = MainWindow.SwitchState(MainWindow.ScreenMode.Fullscreen);
            ToggleFullscreenState = screenMode == MainWindow.ScreenMode.Fullscreen;
            // Switching window state can move focus, so the page re-takes logical focus
            // afterwards.
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }
        public void ClearFilter()
        {
            FilterText = StringExtensions.Empty;
        }
        private void ShowEpgPanel(object sender, RoutedEventArgs e)
        {
            // ToggleEpgPanel also calls this when the guide is already visible.
            GetResource<Storyboard>(ResourceStringLoader.LookupString(1152004943)).Begin(GuideChannelView);
        }
        private void ToggleEpgPanel(object sender, RoutedEventArgs e)
        {
            // The guide opens only when it is not visible and EPG items exist. Its title is a
            // resource prefix followed by the player's media title. A hidden guide with no items
            // does nothing.
            if(EpgListItems != null && GuideChannelView.Visibility != Visibility.Visible && EpgListItems.Count > 0)
            {
                GuideChannelView.EpgChannelName = ResourceStringLoader.LookupString(1152010760) + mpvPlayer.MediaTitle;
                GetResource<Storyboard>(ResourceStringLoader.LookupString(1152010875)).Begin(GuideChannelView);
                return;
            }
            if(GuideChannelView.Visibility == Visibility.Visible)
            {
                ShowEpgPanel(sender, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Drops everything before the first space and trims the rest. "12 News Channel" has its
        /// space at index 2, so the substring " News Channel" trims to "News Channel". Text without
        /// a space is just trimmed.
        /// </summary>
        private static string SkipFirstWord(string text)
        {
            var index = StringExtensions.IndexOfQuick(text, ' ', 0);
            if(index != -1)
            {
                return StringExtensions.TrimFast(StringExtensions.UnsafeSubstring(text, index, text.Length - index));
            }
            return StringExtensions.TrimFast(text);
        }
        private void OnLiveDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Acts only when exactly one row is selected. The entry is taken from the
                // collection view's current item, not the grid's selection.
                var grid = sender as DataGrid;
                if(grid != null && grid.SelectedItems.Count == 1)
                {
                    var entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null)
                    {
                        // An entry without a URL is a category, whose contents are loaded; an
                        // entry with a URL is played. The async calls are not awaited, so the
                        // catch covers only exceptions thrown before their first await.
                        if(StringExtensions.IsNullOrEmpty(entry.Url))
                            LoadEntryAsync(entry.Id, entry.Title);
                        else PlayEntryAsync(entry);
                    }
                }
            }
            catch
            {
            }
        }
        private void OnVodDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var grid = sender as DataGrid;
                if(grid != null && grid.SelectedItems.Count == 1)
                {
                    var entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null)
                    {
                        // For VOD, an entry without a URL opens that category instead of playing.
                        if(StringExtensions.IsNullOrEmpty(entry.Url))
                            OpenVodCategory(entry.Id, entry.Title);
                        else PlayEntryAsync(entry);
                    }
                }
            }
            catch
            {
            }
        }
        private void OnSeriesDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var grid = sender as DataGrid;
                if(grid != null && grid.SelectedItems.Count == 1)
                {
                    var entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null)
                    {
                        // For UserPass portals, entries without a URL are drilled into while
                        // seriesLevel is below 3: starting at 1, two drill-downs reach 3, after
                        // which entries are played. Mac portals drill whenever the URL is empty or
                        // the level is below 4, so at levels 1 to 3 they drill even when a URL is
                        // present, and they pass StreamType instead of the Id as the second
                        // argument.
                        if(GetPortalType() == PortalType.UserPass && 
                        StringExtensions.IsNullOrEmpty(entry.Url) && seriesLevel < 3)
                        {
                            PlaySeriesAsync(entry.Id, entry.Id, entry.Title, seriesLevel);
                            seriesLevel++;
                        }
                        else if(GetPortalType() == PortalType.Mac &&
                        (StringExtensions.IsNullOrEmpty(entry.Url) || seriesLevel < 4))
                        {
                            PlaySeriesAsync(entry.Id, entry.StreamType, entry.Title, seriesLevel);
                            seriesLevel++;
                        }
                        else PlayEntryAsync(entry);
                    }
                }
            }
            catch
            {
            }
        }
        private void OnProgressSliderDown(object sender, MouseButtonEventArgs e)
        {
            // Progress updates stop while the slider is held, so ticks do not move the thumb under
            // the pointer.
            progressTimer.Stop();
            if(seekTimer == null)
            {
                // The seek timer is created on first use and then reused; restarting it begins its
                // 500 ms interval again.
                seekTimer = new DispatcherTimer()
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 500),
                    IsEnabled = false
                };
                seekTimer.Tick += OnSeekTimerTick;
            }
            else seekTimer.Stop();
            // Playback pauses during the drag, and the seek timer restarts its 500 ms interval on
            // every press.
            mpvPlayer.Pause();
            seekTimer.Start();
        }
        private void OnProgressSliderUp(object sender, MouseButtonEventArgs e)
        {
            // The slider's position is applied once on release. Playback then resumes even if it
            // was paused before the press, and progress updates restart.
            mpvPlayer.Position = PositionPlayer;
            seekTimer?.Stop();
            mpvPlayer.Resume();
            progressTimer.Start();
        }
        private void ToggleMute(object sender, RoutedEventArgs e)
        {
            // The new state comes from the player's own mute flag, not from ToggleIsMuted, so the
            // toggle resyncs if the two had drifted apart.
            ToggleIsMuted = !mpvPlayer.IsMuted;
            mpvPlayer.IsMuted = ToggleIsMuted;
            NotificationMessage = ToggleIsMuted ? ResourceStringLoader.LookupString(1152010818) : ResourceStringLoader.LookupString(1152010833);
        }
        private void TogglePlayPause(object sender, RoutedEventArgs e)
        {
            // The player's IsPlaying decides the action, so a paused or stopped player is resumed.
            if(mpvPlayer.IsPlaying)
            {
                mpvPlayer.Pause();
                return;
            }
            mpvPlayer.Resume();
        }
        /// <summary>
        /// The current entry of the selected tab is started only when nothing is selected as
        /// playing, a different entry is current, or the current entry is not playing. Pressing
        /// play on the entry already playing does nothing. &amp;&amp; binds tighter than ||, so the
        /// last test reads (entry == selected &amp;&amp; !IsPlaying).
        /// </summary>
        private void PlaySelected()
        {
            M3UEntry entry;
            if (LiveTab.IsSelected)
            {
                if(LiveGrid.Items.Count > 0)
                {
                    entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null && (GetSelectedEntry() == null || entry != GetSelectedEntry() || 
                    entry == GetSelectedEntry() && !mpvPlayer.IsPlaying)) 
                    {
                        if(StringExtensions.IsNullOrEmpty(entry.Url))
                            LoadEntryAsync(entry.Id, entry.Title);
                        else PlayEntryAsync(entry);
                    }
                }
            }
            else if(VodTab.IsSelected)
            {
                if(VodGrid.Items.Count > 0)
                {
                    entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null && (GetSelectedEntry() == null || entry != GetSelectedEntry() || 
                    entry == GetSelectedEntry() && !mpvPlayer.IsPlaying)) 
                    {
                        if(StringExtensions.IsNullOrEmpty(entry.Url))
                            OpenVodCategory(entry.Id, entry.Title);
                        else PlayEntryAsync(entry);
                    }
                }
            }
            else if(SeriesTab.IsSelected)
            {
                if(SeriesGrid.Items.Count > 0)
                {
                    entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null)
                    {
                        if(GetSelectedEntry() == null || entry != GetSelectedEntry() ||
                        entry == GetSelectedEntry() && !mpvPlayer.IsPlaying)
                        {
                            // The series branch repeats the double-click rules: UserPass drills
                            // below level 3 only when the URL is empty, while Mac drills when the
                            // URL is empty or the level is below 4.
                            if(GetPortalType() == PortalType.UserPass && seriesLevel < 3 && 
                            StringExtensions.IsNullOrEmpty(entry.Url))
                            {
                                PlaySeriesAsync(entry.Id, entry.Id, entry.Title, seriesLevel);
                                seriesLevel++;
                            }
                            else if(GetPortalType() == PortalType.Mac &&
                            (StringExtensions.IsNullOrEmpty(entry.Url) || seriesLevel < 4))
                            {
                                PlaySeriesAsync(entry.Id, entry.StreamType, 
                                entry.Title, seriesLevel);
                                seriesLevel++;
                            }
                            else PlayEntryAsync(entry);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With 5 rows and the current position at 4, 4 &gt; 4 is false, so selection wraps to the
        /// first row. With no current row (position -1), 4 &gt; -1 moves to row 0. Series entries
        /// are always played directly here, never drilled into, and seriesLevel is not changed.
        /// </summary>
        private void PlayNextEntry(bool play)
        {
            M3UEntry entry;
            if(LiveTab.IsSelected)
            {
                if(LiveGrid.Items.Count > 0)
                {
                    // Moving past the last row wraps to the first; play false only moves the
                    // selection without playing.
                    if(LiveGrid.Items.Count - 1 > LiveSourceCollectionView.CurrentPosition)
                        LiveSourceCollectionView.MoveCurrentToNext();
                    else LiveSourceCollectionView.MoveCurrentToFirst();
                    entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null)
                    {
                        // The new current row is scrolled into view whether or not it is played,
                        // so a selection-only move stays visible.
                        LiveGrid.ScrollIntoView(entry);
                        if(play) PlayEntryAsync(entry);
                    }
                }
            }
            else if(VodTab.IsSelected)
            {
                if(VodGrid.Items.Count > 0)
                {
                    if(VodGrid.Items.Count - 1 > VodSourceCollectionView.CurrentPosition)
                        VodSourceCollectionView.MoveCurrentToNext();
                    else VodSourceCollectionView.MoveCurrentToFirst();
                    entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null)
                    {
                        VodGrid.ScrollIntoView(entry);
                        if(play) PlayEntryAsync(entry);
                    }
                }
            }
            else if(SeriesTab.IsSelected)
            {
                if(SeriesGrid.Items.Count > 0)
                {
                    if(SeriesGrid.Items.Count - 1 > SeriesSourceCollectionView.CurrentPosition)
                        SeriesSourceCollectionView.MoveCurrentToNext();
                    else SeriesSourceCollectionView.MoveCurrentToFirst();
                    entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                    if(entry != null)
                    {
                        SeriesGrid.ScrollIntoView(entry);
                        if(play) PlayEntryAsync(entry);
                    }
                }
            }
        }
    }
}
