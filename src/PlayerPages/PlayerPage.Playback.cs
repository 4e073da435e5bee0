/*
 * Handles the playback side of the player page. It builds and clears the video, audio and subtitle
 * track menus from the mpv player's track list, and turns load, pause, resume and failure events
 * into notifications and log lines. It mirrors the player's position and duration into bindable
 * properties and pushes seek positions back on the UI thread. It also starts and stops recording
 * driven by the scheduler. LoadTrackMenus only appends items, so ClearTrackMenus has to run before
 * the menus are rebuilt. Each shown stop path goes through StopPlaybackAndClearSchedules.
 */
#pragma warning disable 1591
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.Host.Types;
using belreren.Helpers;
using belreren.M3U.Xtream.Entities;
using static belreren.MainWindow;
using belreren.Scheduling;
using Binding = System.Windows.Data.Binding;
using MenuItem = System.Windows.Controls.MenuItem;

namespace PlayerPages
{
    public sealed partial class PlayerPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Fills each track menu from the player's track list, keyed by track name with the track
        /// id as value. A type gets items and is enabled only when it has more than one track. With
        /// a single audio track, for example, Count is 1 and the audio menu stays as it was.
        /// </summary>
        private void LoadTrackMenus()
        {
            var list = mpvPlayer.TrackList;
            if (list != null && list.Count > 0)
            {
                // If numB is null, the lifted comparison numB?.Count > 1 yields false, so a
                // missing or null entry is skipped like a single track.
                if (list.TryGetValue(TrackType.Video, out var numB) && numB?.Count > 1)
                {
                    var selectedValue = mpvPlayer.VideoTrack;
                    numB.ForEachEnumerable(item =>
                    {
                        // Tracks with an empty name get no menu item, so a menu can be enabled
                        // with fewer items than tracks.
                        if (item.Key.Any())
                        {
                            var cmi = new MenuItem {Header = item.Key};
                            // The item whose value equals the player's current video track starts
                            // checked, marking the active selection.
                            if (selectedValue == item.Value)
                                cmi.IsChecked = true;
                            cmi.Click += OnVideoTrackMenuClick;
                            VideoTrackMenuItem.Items.Add(cmi);
                        }
                    });
                    VideoTrackMenuItem.IsEnabled = true;
                }

                if (list.TryGetValue(TrackType.Audio, out var numA) && numA?.Count > 1)
                {
                    var selectedValue = mpvPlayer.AudioTrack;
                    numA.ForEachEnumerable(item =>
                    {
                        if (item.Key.Any())
                        {
                            var cmi = new MenuItem {Header = item.Key};
                            if (selectedValue == item.Value)
                                cmi.IsChecked = true;
                            cmi.Click += OnAudioTrackMenuClick;
                            AudioTrackMenuItem.Items.Add(cmi);
                        }
                    });
                    AudioTrackMenuItem.IsEnabled = true;
                }

                if (list.TryGetValue(TrackType.Sub, out var numS) && numS?.Count > 1)
                {
                    var selectedValue = mpvPlayer.SubtitleTrack;
                    numS.ForEachEnumerable(item =>
                    {
                        if (item.Key.Any())
                        {
                            var cmi = new MenuItem {Header = item.Key};
                            if (selectedValue == item.Value)
                                cmi.IsChecked = true;
                            cmi.Click += OnSubtitleTrackMenuClick;
                            SubtitleTrackMenuItem.Items.Add(cmi);
                        }
                    });
                    SubtitleTrackMenuItem.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Undoes LoadTrackMenus by detaching each item's Click handler before removing the items,
        /// so discarded items no longer point at the page's handlers. A menu is disabled only when
        /// it had items; an empty menu keeps its enabled state.
        /// </summary>
        private void ClearTrackMenus()
        {
            int i, count;

            count = VideoTrackMenuItem.Items.Count;
            if (count > 0)
            {
                for (i = 0; i < count; i++)
                {
                    // Items that are not MenuItem instances are skipped by the pattern match, but
                    // Items.Clear still removes them.
                    if (VideoTrackMenuItem.Items[i] is MenuItem item)
                        item.Click -= OnVideoTrackMenuClick;
                }

                VideoTrackMenuItem.Items.Clear();
                VideoTrackMenuItem.IsEnabled = false;
            }

            count = AudioTrackMenuItem.Items.Count;
            if (count > 0)
            {
                for (i = 0; i < count; i++)
                {
                    if (AudioTrackMenuItem.Items[i] is MenuItem item)
                        item.Click -= OnAudioTrackMenuClick;
                }

                AudioTrackMenuItem.Items.Clear();
                AudioTrackMenuItem.IsEnabled = false;
            }

            count = SubtitleTrackMenuItem.Items.Count;
            if (count > 0)
            {
                for (i = 0; i < count; i++)
                {
                    if (SubtitleTrackMenuItem.Items[i] is MenuItem item)
                        item.Click -= OnSubtitleTrackMenuClick;
                }

                SubtitleTrackMenuItem.Items.Clear();
                SubtitleTrackMenuItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Blanks the title, reports and logs the failure, then resets the page's playback state.
        /// </summary>
        private void HandlePlaybackError()
        {
            TitleText.Text = StringExtensions.Empty;
            NotificationMessage = "PlaybackFailed";
            Log.Write("PlaybackFailed");
            ResetPlaybackState();
        }

        /// <summary>
        /// Fullscreen stays disabled until OnMediaLoaded enables it again. The notification is set
        /// as soon as PlayEntryAsync returns, whether or not the new entry has loaded.
        /// </summary>
        private void ReplaySelectedEntry()
        {
            FullscreenMenuItem.IsEnabled = false;
            PlayEntryAsync(GetSelectedEntry());
            NotificationMessage = "FailedToDownload";
        }

        /// <summary>
        /// Fullscreen is disabled here and turned back on only by OnMediaLoaded, once the next
        /// entry has actually loaded.
        /// </summary>
        private void PlayFollowingEntry()
        {
            FullscreenMenuItem.IsEnabled = false;
            PlayNextEntry(true);
            NotificationMessage = "FailedToLoad";
        }

        /// <summary>
        /// Enables the controls that need loaded media and shows the EPG notification only when an
        /// EPG item is current. The media title is appended to both the message and the log line.
        /// </summary>
        private void OnMediaLoaded()
        {
            MuteMenuItem.IsEnabled = true;
            MediaLoadedVisibility = Visibility.Visible;
            if (currentEpgItem != null)
            {
                EpgNotification = currentEpgItem;
            }

            NotificationMessage = "PlayingPlaylist" + mpvPlayer.MediaTitle;
            FullscreenMenuItem.IsEnabled = true;
            Log.Write("PlayingPlaylist" + mpvPlayer.MediaTitle + "WithUrl" +
                    mpvPlayer.CurrentUrl + ".");
        }

        /// <summary>
        /// IsBuffering follows the player's cache-pause flag, but it is written false only when it
        /// was true. Duration and position are copied in seconds and then formatted by
        /// ConvertSecToTime for display.
        /// </summary>
        private void UpdatePlaybackState()
        {
            if (mpvPlayer.IsPausedForCache)
            {
                IsBuffering = true;
            }
            else if (IsBuffering)
            {
                IsBuffering = false;
            }

            DurationPlayer = mpvPlayer.Duration;
            PositionPlayer = mpvPlayer.Position;
            DurationTime = FormatTimeHelper.ConvertSecToTime(DurationPlayer);
            PositionTime = FormatTimeHelper.ConvertSecToTime(PositionPlayer);
        }

        /// <summary>
        /// Shows mpv's own info overlay while media is loaded.
        /// </summary>
        private void ShowMediaInfo()
        {
            if (mpvPlayer.IsMediaLoaded)
            {
                mpvPlayer.ShowInfo();
            }
            else
            {
                // With no media loaded the info timer stops and only a placeholder text is shown.
                infoTimer.Stop();
                mpvPlayer.ShowText(StringExtensions.Empty, "FileNotLoaded");
            }
        }

        /// <summary>
        /// The guard means a repeated resume event neither sets the flag again nor repeats the play
        /// notification.
        /// </summary>
        private void OnPlaybackResumed()
        {
            if (ToggleIsPlaying == false)
            {
                ToggleIsPlaying = true;
                NotificationMessage = "EventPlay";
            }
        }

        /// <summary>
        /// Mirrors OnPlaybackResumed: the pause notification appears only on a real change from
        /// playing to paused.
        /// </summary>
        private void OnPlaybackPaused()
        {
            if (ToggleIsPlaying)
            {
                ToggleIsPlaying = false;
                NotificationMessage = "EventPause";
            }
        }

        /// <summary>
        /// Decodes Base64 text in the EPG entry and adds it to EpgListItems. Fields that fail to
        /// decode keep their raw text. A decoded description is cut at its first "=", so "News
        /// tonight=x" becomes "News tonight".
        /// </summary>
        private void AddEpgItem(XtreamEpgItems e)
        {
            if (e.description.TryGetFromBase64String(out var desc))
            {
                var index = desc.FastIndexOfString("=");
                if (index != -1)
                {
                    desc = desc.UnsafeSubstring(0, index);
                }

                e.description = desc;
            }

            if (e.title.TryGetFromBase64String(out var title))
            {
                e.title = title;
            }

            // Field mapping: title to name, description to descr, both timestamps kept, and start
            // and end to t_time and t_time_to.
            EpgListItems.Add(new MagEpgItem
            {
                name = e.title,
                descr = e.description,
                start_timestamp = e.start_timestamp,
                stop_timestamp = e.stop_timestamp,
                t_time = e.start,
                t_time_to = e.end
            });
        }

        /// <summary>
        /// The tick is routed through DispatcherHelper.CheckBeginInvokeOnUI, so the player is
        /// touched only on the UI thread.
        /// </summary>
        private void OnSeekTimerTick(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(ApplySeekPosition);
        }

        /// <summary>
        /// Writing the page's PositionPlayer into the player's Position seeks playback to that
        /// point.
        /// </summary>
        private void ApplySeekPosition()
        {
            mpvPlayer.Position = PositionPlayer;
        }

        /// <summary>
        /// Logs the stop first and then tears playback and schedules down.
        /// </summary>
        private void OnSchedulesDone()
        {
            Log.Write("Recording has stopped!");
            StopPlaybackAndClearSchedules(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Starts writing the stream to a timestamped file with the Record_belreren_ prefix and the
        /// .ts extension in the recording location. It then updates the record menu, notification,
        /// icon and indicator and shows the next schedule entry.
        /// </summary>
        private void StartRecording()
        {
            Log.Write("Recording in progress...");

            // An unset location falls back to belreren\Record under the user's documents
            // folder, and that value is stored in the config.
            if (ConfigMng.Instance.RecordingLocation.IsNullOrEmpty())
            {
                ConfigMng.Instance.RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "belreren", "Record");
            }

            // With the digital clock shown, the indicator and schedule text sit 40 units lower (95
            // and 160 instead of 55 and 120), keeping them below the clock.
            if (ConfigMng.Instance.IsDigitalClock)
            {
                RecordingIndicator.Margin = new Thickness(0, 95, 30, 0);
                ScheduleText.Margin = new Thickness(0, 160, 30, 0);
            }
            else
            {
                RecordingIndicator.Margin = new Thickness(0, 55, 30, 0);
                ScheduleText.Margin = new Thickness(0, 120, 30, 0);
            }

            RecordMenuItem.IsChecked = true;
            mpvPlayer.StartRecording(PathExtensions.GetTimestampedFilePath(ConfigMng.Instance.RecordingLocation,
                "Record_belreren_", ".ts"));
            NotificationMessage = "RecordingInProgress";

            // A missing or failing icon resource is swallowed, so recording carries on with the
            // old icon fill.
            try
            {
                RecordIcon.Fill = this.GetResource<Brush>("earth_icon_recording");
            }
            catch
            {
                // ignored
            }

            RecordingIndicator.IsActive = true;
            var nextItem = SchedulerService.GetNextEntry();
            // The next scheduled entry is shown only when the schedule is at its end and another
            // entry exists. Otherwise the name is hidden and the schedule timer stopped.
            if (RecordingSchedule.IsEnd && nextItem != null)
            {
                ScheduleText.Text = nextItem.ToString();
            }
            else
            {
                ScheduleText.Text = StringExtensions.Empty;
                ScheduleText.Visibility = Visibility.Hidden;
                scheduleTimer.Stop();
            }
        }

        /// <summary>
        /// Stops playback and clears schedules through the same routine as the schedule handlers,
        /// then logs.
        /// </summary>
        private void StopRecording()
        {
            StopPlaybackAndClearSchedules(null, new RoutedEventArgs());
            Log.Write("Recording has stopped!");
        }

        /// <summary>
        /// Acts only when the schedule is no longer at its start. It stops the schedule timer and
        /// clears all schedules before stopping playback, so no further entry can fire during
        /// teardown.
        /// </summary>
        private void OnScheduleEnded()
        {
            if (!RecordingSchedule.IsStart)
            {
                scheduleTimer.Stop();
                SchedulerService.ClearSchedules();
                StopPlaybackAndClearSchedules(null, new RoutedEventArgs());
                Log.Write("Recording has stopped!");
            }
        }

        /// <summary>
        /// After the handle hides, focus returns to PageRoot so keyboard input goes back to the
        /// page.
        /// </summary>
        private void OnPlaylistHandleHidden(object sender, EventArgs e)
        {
            PlaylistHandle.Visibility = Visibility.Hidden;
            PageRoot.Focus();
        }

        /// <summary>
        /// Hides the playlist and clears its toggle. The handle is shown and animated only while
        /// the bottom bar is at least partly visible (opacity above zero). Its margin animates to
        /// zero over fadeDuration.
        /// </summary>
        private void OnPlaylistHidden(object sender, EventArgs e)
        {
            PlaylistGrid.Visibility = Visibility.Hidden;
            TogglePlaylist = false;
            if (BottomGrid.Opacity > 0)
            {
                // The storyboard resource is cloned, so the copy is the one started on
                // PlaylistHandle rather than the shared resource instance.
                var marginAnimation = this.GetResource<Storyboard>("InfoStackFrontAnimation").Clone();
                PlaylistHandle.Visibility = Visibility.Visible;
                marginAnimation.Begin(PlaylistHandle);
                var aniMargin = new ThicknessAnimation(new Thickness(0), fadeDuration);
                PlaylistHandle.BeginAnimation(MarginProperty, aniMargin);
            }
        }
    }
}
