/*
 * Code-behind handlers for the player page: stopping recordings and schedules, picture
 * adjustments, sliding the playlist panel, the digital clock, width-based control hiding, window
 * drag-resizing, title filters, notifications and opening dropped files by extension. Each picture
 * setting is written both to mpvPlayer and to MainWindow.ConfigMng.Instance so the two stay in
 * step. The playlist panel is opened by SlidePlaylistPanel and closed by HidePlaylistPanel, which
 * animate margins by negative right offsets. Window resizing needs BeginWindowDrag first, then
 * ResizeWindowOnDrag moves, then EndWindowDrag.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Threading;
using belreren;
using belreren.M3U;
using libmpv.Extensions;
using belreren.Helpers;
using belreren.Scheduling;
using belreren.M3U.Models;
using belreren.Pages.Other;

namespace PlayerPages
{
	public sealed partial class PlayerPage : Page, INotifyPropertyChanged
	{
		#region Event Handlers

		/// <summary>
		/// Resets the record menu and indicators first, stops any active recording, then stops the
		/// schedule timer and clears pending schedules only when the scheduler reports some exist.
		/// </summary>
		private void StopPlaybackAndClearSchedules(object o, RoutedEventArgs e)
		{
			RecordMenuItem.IsChecked = false;

			RecordingIndicator.IsActive = false;
			ScheduleText.Visibility = Visibility.Collapsed;

			// Recording is stopped whenever it runs, playing or paused.
			if (mpvPlayer.IsRecording)
			{
				mpvPlayer.StopRecording();

				NotificationMessage = Notification.StopTimer;

				try
				{
					// A failed brush lookup is swallowed here, so the timer stop and schedule
					// clearing below still run.
					RecordIcon.Fill = GetResource<Brush>(ResourceKeys.NegativeKey);
				}
				catch { }
			}

			scheduleTimer.Stop();


			if (SchedulerService.HasScheduledTasks())
			{
				SchedulerService.ClearSchedules();
			}
		}


		private void TogglePicturePopup(object o, RoutedEventArgs e)
		{
			PicturePopup.IsOpen = !PicturePopup.IsOpen;
		}

		private void OnContrastChanged(object o, RoutedPropertyChangedEventArgs<double> e)
		{
			// The cast truncates toward zero, so a slider value of 12.7 sends 12 to the player
			// while the config keeps 12.7.
			mpvPlayer.Contrast = (long)e.NewValue;
			MainWindow.ConfigMng.Instance.Contrast = e.NewValue;
		}


		private void OnBrightnessChanged(object o, RoutedPropertyChangedEventArgs<double> e)
		{
			mpvPlayer.Brightness = (long)e.NewValue;
			MainWindow.ConfigMng.Instance.Brightness = e.NewValue;
		}

		private void OnSaturationChanged(object o, RoutedPropertyChangedEventArgs<double> e)
		{
			mpvPlayer.Saturation = (long)e.NewValue;
			MainWindow.ConfigMng.Instance.Saturation = e.NewValue;
		}

		private void OnHueChanged(object o, RoutedPropertyChangedEventArgs<double> e)
		{
			mpvPlayer.Hue = (long)e.NewValue;
			MainWindow.ConfigMng.Instance.Hue = e.NewValue;
		}



		/// <summary>
		/// Player, slider and config are all set to 0 so none of the three is left holding the old
		/// value.
		/// </summary>
		private void ResetContrast(object o, RoutedEventArgs e)
		{
			mpvPlayer.Contrast = 0;

			ContrastSlider.Value = 0;

			MainWindow.ConfigMng.Instance.Contrast = 0;
		}

		private void ResetBrightness(object o, RoutedEventArgs e)
		{
			mpvPlayer.Brightness = 0;

			BrightnessSlider.Value = 0;

			MainWindow.ConfigMng.Instance.Brightness = 0;
		}

		private void ResetSaturation(object o, RoutedEventArgs e)
		{
			mpvPlayer.Saturation = 0;

			SaturationSlider.Value = 0;

			MainWindow.ConfigMng.Instance.Saturation = 0;
		}

		private void ResetHue(object o, RoutedEventArgs e)
		{
			mpvPlayer.Hue = 0;

			HueSlider.Value = 0;

			MainWindow.ConfigMng.Instance.Hue = 0;
		}


		private void TogglePlaylistOnClick(object o, MouseButtonEventArgs e)
		{
			// A click only opens the panel; closing goes through HidePlaylistPanel.
			if (PlaylistGrid.Visibility != Visibility.Visible)
				SlidePlaylistPanel();
		}

		private void SlidePlaylistPanel()
		{
			if (PlaylistGrid.Visibility != Visibility.Visible)
			{
				// The shared storyboard is cloned so each Completed handler is attached to a fresh
				// copy instead of piling up on the shared one.
				Storyboard showPlaylist = fadeOutStoryboard.Clone();
				showPlaylist.Completed += OnPlaylistHandleHidden;
				showPlaylist.Begin(PlaylistHandle);

				// The handle is shifted 40 units right while it fades, as the panel slides in.
				var value = -40.0D;

				var shiftPlaylistLeft = new ThicknessAnimation(
					new Thickness(
						0.0D,
						0.0D,
						value,
						0.0D),
					fadeDuration);

				PlaylistHandle.BeginAnimation(MarginProperty, shiftPlaylistLeft);

				// The grid is made visible before its fade-in starts, since a collapsed element
				// would not show the animation.
				PlaylistGrid.Visibility = Visibility.Visible;

				GetResource<Storyboard>(ResourceKeys.PlaylistFadeIn).Begin(PlaylistGrid);

				var shiftPlaylist = new ThicknessAnimation(
					new Thickness(
						0.0D,
						0.0D,
						0.0D,
						0.0D),
					fadeDuration);

				// Animating the right margin from its hidden negative value back to zero slides
				// the panel into view.
				PlaylistGrid.BeginAnimation(MarginProperty, shiftPlaylist);

				Cursor = Cursors.Arrow;

				NotificationMessage = Notification.HidePlaylist;

				TogglePlaylist = true;
			}
			else
			{
				// HidePlaylistPanel does not read its arguments, so a null sender is enough.
				HidePlaylistPanel(null, new RoutedEventArgs());
			}
		}



		private void TogglePlaylistPanel(object o, RoutedEventArgs e)
		{
			SlidePlaylistPanel();
		}

		private void ToggleDigitalClock(object o, RoutedEventArgs e)
		{
			// The flag is flipped first and its new value picks the branch below.
			var conf = MainWindow.ConfigMng.Instance;

			conf.IsDigitalClock = !conf.IsDigitalClock;

			if (conf.IsDigitalClock)
			{
				if (RecordMenuItem.IsChecked)
				{
					// With the clock shown and recording on, the indicator and schedule text move
					// 40 units further down than their clock-off positions of 55 and 120.
					RecordingIndicator.Margin = new Thickness(0.0D, 95.0D, 30.0D, 0.0D);
					ScheduleText.Margin = new Thickness(0.0D, 160.0D, 30.0D, 0.0D);

				}

				// The clock is seeded with the current time before the timer starts so it does not
				// show stale values until the first tick.
				var dt = DateTime.Now;

				DigitalClock.Hours = dt.Hour;
				DigitalClock.Minutes = dt.Minute;
				DigitalClock.Seconds = dt.Second;

				clockTimer.Start();

				var showClock = GetResource<Storyboard>(ResourceKeys.ClockFadeIn);

				showClock.Clone().Begin(DigitalClock);
			}
			else
			{
				clockTimer.Stop();

				var hideClock = GetResource<Storyboard>(ResourceKeys.ClockFadeOut);

				hideClock.Clone().Begin(DigitalClock);

				// These margins are reset whether or not recording is on.
				RecordingIndicator.Margin = new Thickness(0.0D, 55.0D, 30.0D, 0.0D);
				ScheduleText.Margin = new Thickness(0.0D, 120.0D, 30.0D, 0.0D);
			}
		}

		private void HidePlaylistPanel(object o, RoutedEventArgs e)
		{
			// Any exception below is swallowed and the remaining steps are skipped.
			try
			{
				Storyboard hidePlaylist = fadeOutStoryboard.Clone();
				hidePlaylist.Completed += OnPlaylistHidden;
				hidePlaylist.Begin(PlaylistGrid);

				// The panel slides off the right edge by its full width; a width of 300 gives a
				// right margin of -300.
				var value = -MainWindow.ConfigMng.Instance.PlaylistWidth;

				var shiftPlaylistRight = new ThicknessAnimation(
					new Thickness(
						0.0D,
						0.0D,
						value,
						0.0D),
					fadeDuration);

				PlaylistGrid.BeginAnimation(MarginProperty, shiftPlaylistRight);

				NotificationMessage = Notification.ShowPlaylist;

				// Focus goes back to the page root so keyboard input reaches the page once the
				// panel is hidden.
				PageRoot.Focus();
			}
			catch { }
		}

		private void OnWindowSizeChanged(object o, SizeChangedEventArgs e)
		{
			var width = e.NewSize.Width;

			// Below 770 the tab panel gets a right margin of a tenth of the width; at 700 that is
			// 70.
			TabPanel.Margin = width < 770.0D ? new Thickness(0.0D, 0.0D, width / 10.0D, 10.0D) : new Thickness(0.0D, 0.0D, 0.0D, 10.0D);
			// Each control has its own threshold; at a width of 500 the previous, fullscreen and
			// repeat buttons are collapsed while picture, volume, guide and schedule stay visible.
			PreviousButton.Visibility = width < 640.0D ? Visibility.Collapsed : Visibility.Visible;
			FullscreenButton.Visibility = width < 555.0D ? Visibility.Collapsed : Visibility.Visible;
			PictureButton.Visibility = width < 475.0D ? Visibility.Collapsed : Visibility.Visible;
			GuideButton.Visibility = width < 395.0D ? Visibility.Collapsed : Visibility.Visible;
			ScheduleButton.Visibility = width < 305.0D ? Visibility.Collapsed : Visibility.Visible;
			RepeatModeButton.Visibility = width < 580.0D ? Visibility.Collapsed : Visibility.Visible;
			VolumeSlider.Visibility = width < 480.0D ? Visibility.Collapsed : Visibility.Visible;
		}

		~PlayerPage()
		{
			// The player is shut down from the finalizer only when isInitialized is false.
			if (!isInitialized)
				ShutdownPlayer();
		}

		private void BeginWindowDrag(object o, MouseButtonEventArgs e)
		{
			if (o is Grid grid)
			{
				isResizing = true;
				// Capturing the mouse keeps move events coming to this grid even when the pointer
				// leaves it.
				grid.CaptureMouse();
			}
		}

		private void EndWindowDrag(object o, MouseButtonEventArgs e)
		{
			if (o is Grid grid)
			{
				isResizing = false;
				grid.ReleaseMouseCapture();
			}
		}

		private void ResizeWindowOnDrag(object o, MouseEventArgs e)
		{
			if (isResizing && o is Grid grid)
			{
				// The position is taken relative to the main window, so it is the new width and
				// height directly.
				var position = e.GetPosition(MainWindow.Instance);
				var width = position.X;
				var height = position.Y;

				grid.CaptureMouse();

				// The window edge lands 5 units past the pointer; pointer X of 795 gives width
				// 800, and a size is only applied when the pointer is right of or below the window
				// origin.
				width += 5.0D;
				if (width > 5.0D)
					MainWindow.Instance.Width = width;

				height += 5.0D;
				if (height > 5.0D)
					MainWindow.Instance.Height = height;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private bool MatchesLiveFilter(object item)
		{
			// Case-insensitive substring match of the entry title against the shared filter; -1
			// means no match. Items are assumed to be M3UEntry.
			return StringExtensions.FastIndexOfIgnoreCase(((M3UEntry)item).Title, filter) != -1;
		}

		private bool MatchesVodFilter(object item)
		{
			return StringExtensions.FastIndexOfIgnoreCase(((M3UEntry)item).Title, filter) != -1;
		}

		private bool MatchesSeriesFilter(object item)
		{
			return StringExtensions.FastIndexOfIgnoreCase(((M3UEntry)item).Title, filter) != -1;
		}
		#endregion
		#region Logic

		private void ShowNotification()
		{
			// An empty message hides the notification and returns without raising PropertyChanged.
			if (StringExtensions.IsNullOrEmpty(notificationText))
			{
				Notifications.Opacity = 0.0D;
				return;
			}

			// The subscription state picks a confirm or deny fade-in.
			if (GetIsPlayerSubscribed())
			{
				GetResource<Storyboard>(ResourceKeys.ConfirmFadeIn).Begin(Notifications);
			}
			else
			{
				GetResource<Storyboard>(ResourceKeys.DenyFadeIn).Begin(Notifications);
			}

			OnPropertyChanged(Notification.NotificationMessageChanged);
		}

		private void OpenFileByExtension(string playlist, int row)
		{
			// The extension is uppercased before comparing with the playlist and subtitle entries;
			// files matching no branch are ignored.
			var extension = playlist.SafeExtension().FastToUpper();

			if (extension == belreren.M3U.Resources.Strings.Extensions_Json || extension == belreren.M3U.Resources.Strings.Extensions_Playlist)
			{
				// A new token source is made per load; passing its token to Task.Run also skips
				// the delegate if cancelled before it starts.
				listLoadCancel = new CancellationTokenSource();
				var wait = new PleaseWait();
				wait.CancelClick += PleaseWaitCancelClick;
				PushPage(wait);

				liveItems.Clear();
				Task.Run(async () =>
				{
					await EpgPlaylistGuide.Read(playlist, row, liveItems, listLoadCancel.Token);
					// Back on the UI thread, IsArcsActive is cleared before PopPage so this path
					// pops the wait page only while it is still active.
					DispatcherHelper.InvokeOnUI(() => { if (wait.IsArcsActive) { wait.IsArcsActive = false; PopPage(); } });
				}, listLoadCancel.Token);
			}
			else if (FileFilters.SubtitleExtensions.Contains(extension))
			{
				// Subtitles are only swapped when media is loaded; the old subtitle is removed
				// before the new file is added.
				if (mpvPlayer.IsMediaLoaded)
				{
					mpvPlayer.RemoveSubtitle();
					mpvPlayer.AddSubtitle(playlist);

					NotificationMessage = Notification.SubtitleFile + playlist.SafeFileName();
				}
			}
			else if (AsyncEnumerableExtensions.AnyEnumerable(FileFilters.ImageExtensions, (p) => string.Equals(playlist.SafeExtension(), p, StringComparison.CurrentCultureIgnoreCase)))
			{
				var logoFile = playlist.SafeFileName();
				var logoSize = MainWindow.ConfigMng.Instance.LogoSize;

				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					Notifications.Show(string.Format(belreren.M3U.Resources.Strings.ChannelLogo, logoFile), 8, logoSize);
				});
			}
		}
		#endregion
	}
}
