/*
 * Runs the player page's commands from buttons, menus, keys and the clock's context menu. It steps
 * through the Live, VOD and Series grids, and stops or resets playback. It loads media, playlists
 * and subtitles from a file dialog or the clipboard, cycles aspect ratio and repeat mode, takes
 * snapshots and manages recording schedules. The handlers share page state: mpvPlayer, the three
 * item collections and their collection views, the info, progress and schedule timers, and the
 * cancellation sources. Playlists load on Task.Run behind a pushed PleaseWait page with a fresh
 * listLoadCancel. OnScheduleConfirmClicked registers times with SchedulerService and starts
 * scheduleTimer, whose ticks in OnSchedulerTick start and stop recording until no tasks remain.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using libmpv.Extensions;
using libmpv.VistaDialog;
using belreren;
using belreren.Controls.Subtitles;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.Pages.Other;
using belreren.Scheduling;

namespace PlayerPages
{
    public sealed partial class PlayerPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Steps back one row in whichever of the three tabs is selected. It does nothing at the
        /// first row (CurrentPosition 0) or on an empty grid, and never wraps to the end. When play is
        /// false the row is only selected and scrolled into view, not played.
        /// </summary>
        private void SelectPreviousEntry(bool play)
        {
            // One variable is shared by the three tab branches, and each branch assigns it only
            // after moving the view's current item.
            M3UEntry entry;
            if (LiveTab.IsSelected)
            {
                // Without the CurrentPosition > 0 guard, MoveCurrentToPrevious at row 0 would move
                // the view before its first item and leave CurrentItem null. For example, position
                // 3 moves to 2, while position 0 stays put.
                if (LiveGrid.Items.Count > 0 && LiveSourceCollectionView.CurrentPosition > 0)
                {
                    LiveSourceCollectionView.MoveCurrentToPrevious();
                    // The "as" cast gives null for an item that is not an M3UEntry, and then
                    // nothing is scrolled or played.
                    entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        LiveGrid.ScrollIntoView(entry);
                        // The result of PlayEntryAsync is not awaited, so this method returns
                        // without waiting on playback.
                        if (play)
                            PlayEntryAsync(entry);
                    }
                }
            }
            else if (VodTab.IsSelected)
            {
                // The same guard and step as in the live branch, applied to VodGrid and its view.
                if (VodGrid.Items.Count > 0 && VodSourceCollectionView.CurrentPosition > 0)
                {
                    VodSourceCollectionView.MoveCurrentToPrevious();
                    entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        VodGrid.ScrollIntoView(entry);
                        if (play)
                            PlayEntryAsync(entry);
                    }
                }
            }
            else if (SeriesTab.IsSelected)
            {
                // The same guard and step again, for SeriesGrid and its view.
                if (SeriesGrid.Items.Count > 0 && SeriesSourceCollectionView.CurrentPosition > 0)
                {
                    SeriesSourceCollectionView.MoveCurrentToPrevious();
                    entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        SeriesGrid.ScrollIntoView(entry);
                        if (play)
                            PlayEntryAsync(entry);
                    }
                }
            }
        }
        /// <summary>
        /// Forward steps go through PlayNextEntry, while backward steps use SelectPreviousEntry.
        /// Both are asked to play the entry.
        /// </summary>
        private void OnSelectNextClicked(object sender, RoutedEventArgs e) => PlayNextEntry(true);
        private void OnSelectPreviousClicked(object sender, RoutedEventArgs e) => SelectPreviousEntry(true);
        private void OnStopClicked(object sender, RoutedEventArgs e)
        {
            // Navigation state and the selected entry are cleared before the player is touched.
            SetNavigationState(NavigationState.None);
            SetSelectedEntry(null);
            if (mpvPlayer is not null)
            {
                // An active recording is ended through StopPlaybackAndClearSchedules before the
                // rest of the teardown runs.
                if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsRecording)
                    StopPlaybackAndClearSchedules(null, new RoutedEventArgs());
                // Stopping the info timer is paired with ShowText of empty text, which clears the
                // info overlay that the timer was refreshing.
                if (infoTimer.IsEnabled)
                {
                    infoTimer.Stop();
                    mpvPlayer.ShowText(StringExtensions.Empty, ResourceHelper.LOffline);
                }
                // IsPlaying is read here, before ResetPlaybackState calls mpvPlayer.Stop(), so the
                // stopping log and notification reflect the state from before the stop.
                if (mpvPlayer.IsPlaying)
                {
                    MainWindow.Log.Write(ResourceHelper.LStopping);
                    NotificationMessage = ResourceHelper.LNotificationStopping;
                }
                // Because progressTimer is already stopped here, ResetPlaybackState finds it
                // disabled and skips its own LStopping log entry.
                progressTimer.Stop();
                ResetPlaybackState();
                TitleText.Text = StringExtensions.Empty;
            }
            // The poster, logo and EPG reset below runs even when mpvPlayer is null.
            ToggleIsPlaying = false;
            PosterImage.Visibility = Visibility.Hidden;
            GuideView.LogoImage.Visibility = Visibility.Hidden;
            PosterImage.Source = null;
            GuideView.LogoImage.Source = null;
            GuideChannelView.LogoChannelView.Source = null;
            GuideChannelView.LogoChannelView.Visibility = Visibility.Hidden;
            SetSelectedEntry(null);
            // EpgListItems may be null, so it is cleared only when it exists.
            EpgListItems?.Clear();
        }

        private void OnFullscreenClicked(object sender, RoutedEventArgs e) => ToggleFullscreen();

        private void OnToggleOverlayClicked(object sender, RoutedEventArgs e)
        {
            // The full mode that SwitchState returns shows the info grid and is reported; any other
            // mode hides it.
            screenMode = MainWindow.SwitchState(MainWindow.ScreenMode.Full);
            InfoGrid.Visibility = screenMode == MainWindow.ScreenMode.Full ? Visibility.Visible : Visibility.Collapsed;
            string m = screenMode == MainWindow.ScreenMode.Full ? ResourceHelper.LFull : ResourceHelper.LWindow;
            NotificationMessage = ResourceHelper.LScreenMode + m;
        }

        private void OnCloseIconClicked(object sender, MouseButtonEventArgs e) => ShutdownPlayer();

        private void OnExitClicked(object sender, RoutedEventArgs e) => ShutdownPlayer();

        /// <summary>
        /// The shared LHidePanel storyboard is begun directly on KeyboardControl, while the
        /// schedule and subtitle panels below begin a Clone() of it.
        /// </summary>
        private void OnHideControlsClicked(object sender, RoutedEventArgs e) => GetResource<Storyboard>(ResourceHelper.LHidePanel).Begin(KeyboardControl);

        private void OnToggleControlsClicked(object sender, RoutedEventArgs e)
        {
            // A hidden panel gets the LShowPanel storyboard. A visible one gets the LHidePanel
            // storyboard that OnHideControlsClicked plays.
            if (KeyboardControl.Visibility != Visibility.Visible)
                GetResource<Storyboard>(ResourceHelper.LShowPanel).Begin(KeyboardControl);
            else
                OnHideControlsClicked(sender, new RoutedEventArgs());
        }
        /// <summary>
        /// The current item of the live view is removed from liveItems, the collection behind it.
        /// Nothing happens when the view has no current M3UEntry.
        /// </summary>
        private void OnRemoveLiveEntryClicked(object sender, RoutedEventArgs e)
        {
            var m = LiveSourceCollectionView.CurrentItem as M3UEntry;
            if (m is not null)
                liveItems.Remove(m);
        }

        private void OnClearLiveListClicked(object sender, RoutedEventArgs e) => liveItems.Clear();

        /// <summary>
        /// This is the same removal as the live handler, using the VOD view and vodItems.
        /// </summary>
        private void OnRemoveVodEntryClicked(object sender, RoutedEventArgs e)
        {
            var m = VodSourceCollectionView.CurrentItem as M3UEntry;
            if (m is not null)
                vodItems.Remove(m);
        }

        private void OnClearVodListClicked(object sender, RoutedEventArgs e) => vodItems.Clear();

        /// <summary>
        /// This is the same removal as the live handler, using the series view and seriesItems.
        /// </summary>
        private void OnRemoveSeriesEntryClicked(object sender, RoutedEventArgs e)
        {
            var m = SeriesSourceCollectionView.CurrentItem as M3UEntry;
            if (m is not null)
                seriesItems.Remove(m);
        }

        private void OnClearSeriesListClicked(object sender, RoutedEventArgs e) => seriesItems.Clear();

        private void OnOpenMediaClicked(object sender, RoutedEventArgs e)
        {
            var context = new FileLoadContext { Page = this };
            var fd = new VistaOpenFileDialog { Multiselect = false };
            fd.Title = ResourceHelper.LOpenMedia;
            fd.RestoreDirectory = true;
            fd.Filter = FileFilters.OpenFilter;
            // Only a confirmed dialog continues. A cancelled one leaves the page unchanged.
            if (fd.ShowDialog(MainWindow.Instance).Value)
            {
                context.Value = fd.FileName;
                // Expected holds the upper-cased extension with its dot, which is the form the
                // case labels compare against. For example, "clip.srt" gives ".SRT" and reaches
                // the subtitle branch.
                context.Expected = context.Value.SafeExtension().FastToUpper();
                var loader = new FileLoader { Owner = context };
                string ext = loader.Owner.Expected;
                // Playlists load in the background and subtitles are added to the player. Any other
                // extension is played only if it is in FileFilters.MediaExtensions, and otherwise
                // ignored.
                switch (ext)
                {
                    // For a playlist, liveItems is emptied and listLoadCancel gets a new source
                    // before the load starts. The wait page's cancel button is wired to the
                    // loader. The token given to Task.Run only stops the task from starting if it
                    // is already cancelled, so a load that is running has to watch for
                    // cancellation itself.
                    case ResourceHelper.LM3u:
                    case ResourceHelper.LM3u8:
                        {
                            liveItems.Clear();
                            listLoadCancel = new();
                            loader.WaitDialog = new PleaseWait();
                            loader.WaitDialog.CancelClick += loader.OnCancelClick;
                            PushPage(loader.WaitDialog);
                            Task.Run(loader.LoadFileAsync, listLoadCancel.Token);
                            break;
                        }
                    // Earlier case labels take priority, so this pattern catches every extension
                    // that is neither a playlist nor one of the six subtitle extensions. ".MKV"
                    // lands here, and ".SRT" falls to default.
                    case not (".SRT" or ".ASS" or ".SSA" or ".SUB" or ".VTT" or ".SMI"):
                        {
                            // context.Matches is the test applied to each media extension. If
                            // nothing matches, the file is not added and not played.
                            if (FileFilters.MediaExtensions.AnyEnumerable(context.Matches))
                            {
                                double size = MainWindow.ConfigMng.Instance.LogoSize;
                                string n = context.Value.SafeFileName();
                                liveItems.Clear();
                                // Two separate M3UEntry objects are built from the same values.
                                // One is added as the only live row and the other is played, so
                                // the played entry is not the same object as the row.
                                liveItems.Add(new(0, n, context.Value, null, size, null, null, null, 0, UrlTypeEnum.Clipboard));
                                PlayEntryAsync(new(0, n, context.Value, null, size, null, null, null, 0, UrlTypeEnum.Clipboard));
                            }
                            break;
                        }
                    default:
                        {
                            // A subtitle is applied only while media is loaded. RemoveSubtitle
                            // runs first, so the new file replaces the current subtitle instead of
                            // joining it.
                            if (mpvPlayer.IsMediaLoaded)
                            {
                                mpvPlayer.RemoveSubtitle();
                                mpvPlayer.AddSubtitle(context.Value);
                                NotificationMessage = ResourceHelper.LSubLoaded + context.Value.SafeFileName();
                            }
                            break;
                        }
                }
            }
        }

        private void OnPasteSourceClicked(object sender, RoutedEventArgs e)
        {
            // The clipboard's text is accepted only if it contains the LHttp or LDrivePath text.
            // Otherwise nothing loads, but focus still returns to PageRoot.
            var context = new LoadChannelsContext { Owner = this };
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                context.Url = Clipboard.GetText(TextDataFormat.Text);
                // IndexOfAnyArray yields -1 when neither the LHttp nor the LDrivePath text is
                // found, and that skips the whole paste.
                context.SourceKind = context.Url.IndexOfAnyArray([ResourceHelper.LHttp, ResourceHelper.LDrivePath]);
                if (context.SourceKind is not -1)
                {
                    // A link that contains the LM3uMarker text anywhere, ignoring case, is loaded as
                    // a playlist even if its extension says otherwise.
                    context.Name = context.Url.FastIndexOfIgnoreCase(ResourceHelper.LM3uMarker) is not -1 ? ResourceHelper.LM3u : context.Url.SafeExtension();
                    // Name is either the LM3u constant, set by the marker test, or the link's own
                    // extension. It is upper-cased so the labels match whatever case the link
                    // used.
                    switch (context.Name.FastToUpper())
                    {
                        case ResourceHelper.LM3u:
                            {
                                // This is the same playlist startup as in OnOpenMediaClicked:
                                // clear liveItems, create a fresh listLoadCancel, push the wait
                                // page, then load on the thread pool.
                                liveItems.Clear();
                                listLoadCancel = new();
                                context.WaitPage = new PleaseWait();
                                context.WaitPage.CancelClick += context.OnCancelClick;
                                PushPage(context.WaitPage);
                                Task.Run(context.LoadAsync, listLoadCancel.Token);
                                break;
                            }
                        // Unlike the file branch, pasted links are not checked against
                        // MediaExtensions. Any extension that is not a subtitle is played,
                        // including a link with no extension at all.
                        case not (".SRT" or ".ASS" or ".SSA" or ".SUB" or ".VTT" or ".SMI"):
                            {
                                context.ChannelName = context.Url.SafeFileName();
                                context.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
                                // AddLiveEntry is queued with BeginInvoke and may run after
                                // PlayEntryAsync has started. It reads ChannelName and LogoSize,
                                // so those two assignments must stay above this call.
                                DispatcherHelper.CheckBeginInvokeOnUI(context.AddLiveEntry);
                                PlayEntryAsync(new(0, context.ChannelName, context.Url, null, context.LogoSize, null, null, null, 0, UrlTypeEnum.Clipboard));
                                break;
                            }
                        default:
                            {
                                if (mpvPlayer.IsMediaLoaded)
                                {
                                    // A pasted subtitle link is resolved behind a wait page whose
                                    // cancel button is hidden. It is started without a
                                    // cancellation token, so it cannot be cancelled from this
                                    // page.
                                    var waitState = new ClipboardWaitState
                                    {
                                        Controller = context,
                                        PleaseWait = new PleaseWait { CancelButton = { Visibility = Visibility.Hidden } }
                                    };
                                    PushPage(waitState.PleaseWait);
                                    Task.Run(waitState.ResolveSubtitle);
                                }
                                break;
                            }
                    }
                }
            }
            // Focus returns to PageRoot on every path, including pastes that were ignored.
            PageRoot.Focus();
        }

        private void OnCopyUrlClicked(object sender, RoutedEventArgs e)
        {
            // The link is copied only when CurrentUrl holds at least one character.
            if (mpvPlayer.CurrentUrl.Any())
            {
                Clipboard.SetData(DataFormats.Text, mpvPlayer.CurrentUrl);
                NotificationMessage = ResourceHelper.LLinkCopied;
            }
        }

        private void OnAspectRatioMenuClicked(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                // The clicked item's header text becomes the aspect ratio, and an empty header is
                // replaced by LAuto. UpdateAspectRatioChecks then checks the item or items whose
                // header equals that text.
                aspectRatio = mi.Header.ToString();
                if (aspectRatio.IsNullOrEmpty())
                    aspectRatio = ResourceHelper.LAuto;
                mpvPlayer.AspectRatio = aspectRatio;
                UpdateAspectRatioChecks(aspectRatio);
                NotificationMessage = ResourceHelper.LAspectRatio + aspectRatio + ResourceHelper.LPassedToMpv;
                MainWindow.Log.Write(ResourceHelper.LAspectRatio + aspectRatio + ResourceHelper.LPassedToMpv);
            }
        }

        private void OnCycleAspectRatioClicked(object sender, RoutedEventArgs e)
        {
            // IndexOfEnumerable finds the first checked MenuItem, or -1 if none is checked.
            int index = AspectRatioMenuItem.Items.IndexOfEnumerable<object>(m => m is MenuItem i && i.IsChecked);
            // The code steps forward only when the checked index is below Count - 3. With 8 items,
            // indexes 0 to 4 advance to 1 to 5. Index 5 or higher, or -1, wraps to item 0, so
            // items 6 and 7 are never reached by cycling.
            if (index is not -1 && index < AspectRatioMenuItem.Items.Count - 3)
            {
                (AspectRatioMenuItem.Items[index] as MenuItem).IsChecked = false;
                // The old check is cleared first. If the next item is not a MenuItem, the aspect
                // ratio stays unchanged.
                if (AspectRatioMenuItem.Items[index + 1] is MenuItem mi)
                {
                    aspectRatio = mi.Header.ToString();
                    if (aspectRatio.IsNullOrEmpty())
                        aspectRatio = ResourceHelper.LAuto;
                    mpvPlayer.AspectRatio = aspectRatio;
                    mi.IsChecked = true;
                    NotificationMessage = ResourceHelper.LAspectRatio + aspectRatio + ResourceHelper.LPassedToMpv;
                    MainWindow.Log.Write(ResourceHelper.LAspectRatio + aspectRatio + ResourceHelper.LPassedToMpv);
                }
            }
            else if (AspectRatioMenuItem.Items[0] is MenuItem m)
            {
                aspectRatio = m.Header.ToString();
                if (aspectRatio.IsNullOrEmpty())
                    aspectRatio = ResourceHelper.LAuto;
                mpvPlayer.AspectRatio = aspectRatio;
                UpdateAspectRatioChecks(aspectRatio);
                NotificationMessage = ResourceHelper.LAspectRatio + aspectRatio + ResourceHelper.LPassedToMpv;
                MainWindow.Log.Write(ResourceHelper.LAspectRatio + aspectRatio + ResourceHelper.LPassedToMpv);
            }
        }

        private void OnClockAlignmentClicked(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                // The menu item's Uid holds the corner index. Values 0 to 3 place the clock
                // top-right, bottom-right, top-left and bottom-left, each 50 from its side edge.
                // The bottom positions sit 110 from the bottom, and the top positions sit 50 from
                // the top.
                int index = mi.Uid.ParseInt();
                switch (index)
                {
                    case 0:
                        {
                            DigitalClock.HorizontalAlignment = HorizontalAlignment.Right;
                            DigitalClock.VerticalAlignment = VerticalAlignment.Top;
                            DigitalClock.Margin = new(0, 50, 50, 0);
                            break;
                        }
                    case 1:
                        {
                            DigitalClock.HorizontalAlignment = HorizontalAlignment.Right;
                            DigitalClock.VerticalAlignment = VerticalAlignment.Bottom;
                            DigitalClock.Margin = new(0, 0, 50, 110);
                            break;
                        }
                    case 2:
                        {
                            DigitalClock.HorizontalAlignment = HorizontalAlignment.Left;
                            DigitalClock.VerticalAlignment = VerticalAlignment.Top;
                            DigitalClock.Margin = new(50, 50, 0, 0);
                            break;
                        }
                    case 3:
                        {
                            DigitalClock.HorizontalAlignment = HorizontalAlignment.Left;
                            DigitalClock.VerticalAlignment = VerticalAlignment.Bottom;
                            DigitalClock.Margin = new(50, 0, 0, 110);
                            break;
                        }
                }
                // The stored alignment is read before it is overwritten, so it can find the
                // previously checked menu item.
                int value = MainWindow.ConfigMng.Instance.DigitalClockAlignment;
                // Both the stored value and the new index are used as item positions only when
                // each is below 4.
                if (DigitalClock.ContextMenu is not null && value < 4 && index < 4)
                {
                    (DigitalClock.ContextMenu.Items[value] as MenuItem).IsChecked = false;
                    (DigitalClock.ContextMenu.Items[index] as MenuItem).IsChecked = true;
                }
                // The index is saved even when it matched no case, in which case the clock's
                // position was left as it was.
                MainWindow.ConfigMng.Instance.DigitalClockAlignment = index;
            }
        }

        private void UpdateAspectRatioChecks(string header)
        {
            // Each MenuItem is checked exactly when its header text equals header, and every other
            // one is cleared. Entries that are not MenuItems are skipped.
            for (int i = 0; i < AspectRatioMenuItem.Items.Count; i++)
            {
                if (AspectRatioMenuItem.Items[i] is MenuItem mi)
                {
                    string h = mi.Header.ToString();
                    mi.IsChecked = h == header;
                }
            }
        }

        /// <summary>
        /// The timers are null-checked, but mpvPlayer is used without a check, so callers must have
        /// it set.
        /// </summary>
        private void ResetPlaybackState()
        {
            if (infoTimer is not null && infoTimer.IsEnabled)
            {
                infoTimer.Stop();
                // Empty text clears the info overlay once its timer stops.
                mpvPlayer.ShowText(StringExtensions.Empty, ResourceHelper.LOffline);
            }
            FullscreenMenuItem.IsEnabled = false;
            IsBuffering = false;
            EpgNotification = null;
            PosterImage.Visibility = Visibility.Hidden;
            PosterImage.Source = null;
            if (progressTimer is not null && progressTimer.IsEnabled)
            {
                progressTimer.Stop();
                MainWindow.Log.Write(ResourceHelper.LStopping);
            }
            mpvPlayer.Stop();
            ScheduleText.Visibility = Visibility.Hidden;
            // The track-menu clear is not awaited, so the reset continues while it runs.
            ClearTrackMenusAsync();
            ToggleIsPlaying = false;
            PositionSlider.Value = 0;
            PositionSlider.Maximum = 100;
            MediaLoadedVisibility = Visibility.Collapsed;
            MuteMenuItem.IsEnabled = false;
            RecordMenuItem.IsChecked = false;
            // A failed brush lookup is swallowed so the rest of the reset still runs.
            try { RecordIcon.Fill = GetResource<Brush>("JPl_Dark"); } catch { }
            // The duration and position readouts both go back to the LMediaTime placeholder.
            DurationTime = PositionTime = ResourceHelper.LMediaTime;
        }

        internal void ShutdownPlayer()
        {
            // Each cancellation source is disposed and set to null, so later code that tests them
            // sees no source.
            isInitialized = true;
            playCancel?.Dispose();
            playCancel = null;
            listLoadCancel?.Dispose();
            listLoadCancel = null;
            logoLoadCancel?.Dispose();
            logoLoadCancel = null;
            // Each timer is stopped through ?. because some may never have been created.
            clockTimer?.Stop();
            seekTimer?.Stop();
            progressTimer?.Stop();
            pointerTimer?.Stop();
            infoTimer?.Stop();
            scheduleTimer?.Stop();
            SetNavigationState(NavigationState.None);
            SetSelectedEntry(null);
            // The config is saved before the player is stopped, so it is written even if the steps
            // below fail.
            MainWindow.ConfigMng.SaveConfig();
            MainWindow.Log.Write(ResourceHelper.LPlayerClosed);
            try
            {
                if (mpvPlayer is not null)
                {
                    IsBuffering = false;
                    mpvPlayer.Stop();
                    // The player's events are unsubscribed only when GetIsPlayerSubscribed reports
                    // a subscription.
                    if (GetIsPlayerSubscribed())
                    {
                        mpvPlayer.MediaPaused -= OnPlaybackPaused;
                        mpvPlayer.MediaResumed -= OnPlaybackResumed;
                        mpvPlayer.MediaLoaded -= OnMediaLoadedAsync;
                        mpvPlayer.MediaFinished -= OnMediaFinishedAsync;
                        mpvPlayer.MediaError -= OnPlayerErrorAsync;
                    }
                }
            }
            catch { }
            // Each try block swallows its own errors, so shutdown always reaches the MainWindow
            // steps and ApplicationShutdown.Run.
            try
            {
                if (Video is not null)
                {
                    Video.VideoMouseWheel -= OnVideoMouseWheel;
                    Video.VideoPreviewKeyDown -= OnKeyDownAsync;
                }
                LiveGrid.MouseDoubleClick -= OnLiveDoubleClick;
                VodGrid.MouseDoubleClick -= OnVodDoubleClick;
                SeriesGrid.MouseDoubleClick -= OnSeriesDoubleClick;
                LiveGrid.PreviewKeyDown -= OnKeyDownAsync;
                VodGrid.PreviewKeyDown -= OnKeyDownAsync;
                SeriesGrid.PreviewKeyDown -= OnKeyDownAsync;
                Drop -= OnFileDrop;
                DragEnter -= OnDragEnter;
                LiveGrid.Drop -= OnFileDrop;
                LiveGrid.DragEnter -= OnDragEnter;
                MainWindow.EnableScreenSaver();
            }
            catch { }
            // The main window is restored to browser mode and this page is removed before the
            // application shutdown runs last.
            MainWindow.ShowContent();
            MainWindow.SwitchState(MainWindow.ScreenMode.Browser);
            MainWindow.RemovePage();
            ApplicationShutdown.Run();
        }

        private void OnPageMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the page makes it its own focus scope and gives it logical focus within
            // that scope.
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }

        private void OnKeyDownAsync(object sender, KeyEventArgs e)
        {
            // Despite its name, this runs synchronously. It hands the key event and its source to
            // ProcessKeyDown.
            ProcessKeyDown(e, sender);
        }

        private void OnInfoToggleClicked(object sender, RoutedEventArgs e)
        {
            // Starting the info display needs loaded media, but stopping it does not, so the
            // overlay can still be cleared after media unloads.
            if (mpvPlayer.IsMediaLoaded && !infoTimer.IsEnabled)
            {
                infoTimer.Start();
                mpvPlayer.ShowInfo();
            }
            else if (infoTimer.IsEnabled)
            {
                infoTimer.Stop();
                mpvPlayer.ShowText(StringExtensions.Empty, ResourceHelper.LOffline);
            }
        }

        private void OnSnapshotClicked(object sender, RoutedEventArgs e)
        {
            // The busy flag stops overlapping snapshots. The finally block clears it even when
            // TakeSnapshot throws.
            if (!GetIsSnapshotBusy() && mpvPlayer.IsPlaying)
            {
                SetIsSnapshotBusy(true);
                try
                {
                    // An unset location becomes a folder under the user's Personal folder and is
                    // stored in the config, so later snapshots reuse it.
                    if (MainWindow.ConfigMng.Instance.SnapshotsLocation.IsNullOrEmpty())
                        MainWindow.ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ResourceHelper.LAppFolder, ResourceHelper.LSnapshotsFolder);
                    mpvPlayer.TakeSnapshot(PathExtensions.GetTimestampedFilePath(MainWindow.ConfigMng.Instance.SnapshotsLocation, ResourceHelper.LSnapshotPrefix, ResourceHelper.LSnapshotExt));
                    NotificationMessage = ResourceHelper.LScreenSaved;
                }
                catch (Exception ex)
                {
                    // A failure is reported with the exception's type and message, and it does not
                    // stop playback.
                    NotificationMessage = string.Format(ResourceHelper.LScreenSaveFailed, ex.GetType(), ex.Message);
                }
                finally
                {
                    SetIsSnapshotBusy(false);
                }
            }
        }

        private void OnLoadSubtitleClicked(object sender, RoutedEventArgs e)
        {
            // The dialog opens only while media is loaded, and the chosen file replaces the
            // current subtitle.
            if (mpvPlayer is not null && mpvPlayer.IsMediaLoaded)
            {
                var fd = new VistaOpenFileDialog { Multiselect = false };
                fd.Title = ResourceHelper.LAddSubtitle;
                fd.RestoreDirectory = true;
                fd.Filter = ResourceHelper.LSubtitleFilter;
                if (fd.ShowDialog(MainWindow.Instance).Value)
                {
                    var fp = fd.FileName;
                    mpvPlayer.RemoveSubtitle();
                    mpvPlayer.AddSubtitle(fp);
                    NotificationMessage = ResourceHelper.LSubLoaded + fp.SafeFileName();
                }
            }
        }

        private void OnSchedulerTick(object sender, EventArgs e)
        {
            // Once no tasks remain, the timer is stopped and OnSchedulesDone runs once. Later
            // ticks cannot happen until the timer is started again.
            if (!SchedulerService.HasScheduledTasks())
            {
                scheduleTimer.Stop();
                DispatcherHelper.CheckInvokeOnUI(OnSchedulesDone);
                return;
            }
            // CheckSchedules returns the action that is due. Any value other than StartRecording
            // or StopRecording goes to OnScheduleEnded.
            var action = SchedulerService.CheckSchedules();
            switch (action)
            {
                case ScheduledAction.StartRecording:
                    DispatcherHelper.CheckInvokeOnUI(StartRecording);
                    break;
                case ScheduledAction.StopRecording:
                    DispatcherHelper.CheckInvokeOnUI(StopRecording);
                    break;
                default:
                    DispatcherHelper.CheckInvokeOnUI(OnScheduleEnded);
                    break;
            }
        }

        private void OnRepeatModeClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The repeat mode cycles 0 to 1 to 2 and back to 0, and any other stored value
                // resets to 0. If GetResource throws, RepeatMode has already been changed but the
                // icon and notification have not.
                switch (MainWindow.ConfigMng.Instance.RepeatMode)
                {
                    case 0:
                        SetNavigationState(NavigationState.RepeatPlaylist);
                        MainWindow.ConfigMng.Instance.RepeatMode = 1;
                        RepeatModeIcon.Data = GetResource<Geometry>(ResourceHelper.LRepeatOne);
                        NotificationMessage = ResourceHelper.LFlowPlayMode;
                        MainWindow.Log.Write(ResourceHelper.LLogFlowMode);
                        break;
                    case 1:
                        SetNavigationState(NavigationState.RepeatCurrent);
                        MainWindow.ConfigMng.Instance.RepeatMode = 2;
                        RepeatModeIcon.Data = GetResource<Geometry>(ResourceHelper.LRepeatAll);
                        NotificationMessage = ResourceHelper.LSingleRepeatMode;
                        MainWindow.Log.Write(ResourceHelper.LLogRepeatCurrent);
                        break;
                    default:
                        SetNavigationState(NavigationState.None);
                        MainWindow.ConfigMng.Instance.RepeatMode = 0;
                        RepeatModeIcon.Data = GetResource<Geometry>(ResourceHelper.LRepeatOff);
                        NotificationMessage = ResourceHelper.LSequentialPlayMode;
                        MainWindow.Log.Write(ResourceHelper.LLogSequential);
                        break;
                }
            }
            catch { }
        }

        private void OnRecordToggleClicked(object sender, RoutedEventArgs e)
        {
            // The toggle does nothing unless playback is running. Starting a recording opens the
            // schedule panel instead of recording at once.
            if (mpvPlayer.IsPlaying && !mpvPlayer.IsRecording)
                OnRecordStartClicked(null, new RoutedEventArgs());
            else if (mpvPlayer.IsPlaying && mpvPlayer.IsRecording)
                StopPlaybackAndClearSchedules(null, new RoutedEventArgs());
        }

        private void OnScheduleResetClicked(object sender, RoutedEventArgs e)
        {
            // A cloned storyboard hides the schedule panel. Clearing the start option drops every
            // schedule and stops the timer. Clearing only the end option removes just the stop
            // action.
            GetResource<Storyboard>(ResourceHelper.LHidePanel).Clone().Begin(RecordingSchedule);
            if (!RecordingSchedule.IsStart)
            {
                scheduleTimer.Stop();
                ScheduleText.Visibility = Visibility.Hidden;
                SchedulerService.ClearSchedules();
            }
            if (!RecordingSchedule.IsEnd)
                SchedulerService.RemoveAction(ScheduledAction.StopRecording);
        }

        private void OnScheduleConfirmClicked(object sender, RoutedEventArgs e)
        {
            GetResource<Storyboard>(ResourceHelper.LHidePanel).Clone().Begin(RecordingSchedule);
            var sD = RecordingSchedule.StartDate;
            var eD = RecordingSchedule.EndDate;
            // A running schedule timer means a schedule is pending. That schedule is replaced,
            // not added to.
            if (scheduleTimer.IsEnabled)
            {
                scheduleTimer.Stop();
                ScheduleText.Visibility = Visibility.Hidden;
                SchedulerService.ClearSchedules();
            }
            // The current time is read once, so both tests below compare against the same moment.
            var ct = DateTime.Now;
            DateTime? endSchedule = null;
            if (RecordingSchedule.IsEnd)
            {
                // Seconds are always zero. An end time that is already past is ignored, so with
                // the time at 20:00, an end of 19:30 that day gives no stop time.
                var end = new DateTime(eD.Year, eD.Month, eD.Day, RecordingSchedule.EndHour, RecordingSchedule.EndMinute, 0);
                if (end > ct)
                    endSchedule = end;
            }
            if (RecordingSchedule.IsStart)
            {
                var arr = new DateTime(sD.Year, sD.Month, sD.Day, RecordingSchedule.StartHour, RecordingSchedule.StartMinute, 0);
                // A start time gets one minute of grace. With a start of 20:00, a confirm at
                // 20:00:45 still schedules 20:00, but a confirm at 20:01:10 does not.
                if (arr.AddMinutes(1) > ct)
                {
                    SchedulerService.ScheduleRecording(arr, endSchedule);
                    ScheduleText.Text = ResourceHelper.LScheduledTime + arr.ToString(CultureInfo.InvariantCulture);
                    scheduleTimer.Start();
                    ScheduleText.Visibility = Visibility.Visible;
                }
                else if (endSchedule.HasValue)
                {
                    // A start time that has passed but has a future end records from now until the
                    // end. ScheduleText keeps whatever text it already had. With the start option
                    // unchecked, nothing is scheduled at all.
                    SchedulerService.ScheduleRecording(ct, endSchedule);
                    ScheduleText.Visibility = Visibility.Visible;
                    scheduleTimer.Start();
                }
            }
        }

        private void OnRecordStartClicked(object sender, RoutedEventArgs e)
        {
            if (mpvPlayer.IsPlaying && !mpvPlayer.IsRecording)
            {
                // The panel is reset and schedules are cleared only when no schedule is pending,
                // so a pending one stays visible for editing.
                if (!scheduleTimer.IsEnabled)
                {
                    RecordingSchedule.SetNewSchedule();
                    SchedulerService.ClearSchedules();
                }
                GetResource<Storyboard>(ResourceHelper.LShowPanel).Clone().Begin(RecordingSchedule);
            }
        }

        private void OnShowSubtitleOverlayClicked(object sender, RoutedEventArgs e)
        {
            // The subtitle panel opens only while media is loaded, using a cloned storyboard.
            if (mpvPlayer.IsMediaLoaded)
                GetResource<Storyboard>(ResourceHelper.LShowPanel).Clone().Begin(SubtitleOverlay);
        }

        private void OnHideSubtitleOverlayClicked(object sender, RoutedEventArgs e) => GetResource<Storyboard>(ResourceHelper.LHidePanel).Clone().Begin(SubtitleOverlay);

        private void OnSubtitleDownloaded(object sender, DownloadedSubEventArgs e)
        {
            // A downloaded file replaces the current subtitle only when media is loaded and the
            // path is not empty.
            if (mpvPlayer.IsMediaLoaded && e.FilePath.Any())
            {
                mpvPlayer.RemoveSubtitle();
                mpvPlayer.AddSubtitle(e.FilePath);
                NotificationMessage = ResourceHelper.LSubLoaded + e.FilePath.SafeFileName();
            }
        }
    }
}
