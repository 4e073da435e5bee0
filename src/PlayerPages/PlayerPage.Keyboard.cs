/*
 * Maps keyboard input on the player page to playback, subtitle, picture, playlist and account
 * actions, and holds small state objects used by the page's category and playlist loaders.
 * ProcessKeyDown resolves a key in one of two switches, one used when Control is held and one
 * otherwise. Each case either calls an existing page handler or changes mpv player properties
 * directly and shows the result through NotificationMessage. The nested classes carry an index, a
 * category or a wait dialog across awaits and marshal list updates onto the UI thread through
 * DispatcherHelper. The file open state shares the page's listLoadCancel source between its cancel
 * button and the load it is waiting on.
 */
#pragma warning disable
using libmpv.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using static belreren.MainWindow;
using belreren.Pages.Other;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PlayerPages
{
	public sealed partial class PlayerPage : Page, INotifyPropertyChanged
	{
		/// <summary>
		/// Sets e.Handled on every key that has a case, so those keys do not travel further. Keys
		/// without a case stay unhandled.
		/// </summary>
		private async void ProcessKeyDown(KeyEventArgs e, object sender)
		{
			// Created up front but used only by the snapshot case, which stores a caught exception
			// here before showing it on the UI thread.
			ErrorNotificationContext errorContext = new ErrorNotificationContext
			{
				Page = this
			};
			// Keystrokes from text and password fields return early, so typing a letter like A or
			// S in a field is not taken as a shortcut.
			if (e.OriginalSource is TextBox || e.OriginalSource is PasswordBox)
			{
				return;
			}
			// Moving focus to the page itself keeps later keys arriving here. A failure while
			// moving focus is swallowed, so key handling still goes on.
			try
			{
				FocusManager.SetIsFocusScope(this, true);
				FocusManager.SetFocusedElement(this, this);
			}
			catch
			{
			}
			// With Control held, only this switch runs and the method returns after it, so Ctrl
			// plus a key never reaches the plain-key cases below.
			if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
			{
				switch (e.Key)
				{
					case Key.A:
						// Aspect cycling is allowed only while the video track menu is enabled,
						// but the key counts as handled either way.
						if (VideoTrackMenuItem.IsEnabled)
						{
							OnCycleAspectRatioClicked(null, new RoutedEventArgs());
						}
						e.Handled = true;
						break;
					case Key.C:
						if (PlayMenuItem.IsEnabled)
						{
							OnCopyUrlClicked(null, new RoutedEventArgs());
						}
						e.Handled = true;
						break;
					case Key.B:
						OnExitClicked(null, new RoutedEventArgs());
						e.Handled = true;
						break;
					case Key.O:
						OnOpenMediaClicked(null, new RoutedEventArgs());
						e.Handled = true;
						break;
					case Key.U:
						OnPasteSourceClicked(null, new RoutedEventArgs());
						e.Handled = true;
						break;
					case Key.S:
						OnLoadSubtitleClicked(null, new RoutedEventArgs());
						e.Handled = true;
						break;
					case Key.K:
						OnToggleControlsClicked(null, new RoutedEventArgs());
						e.Handled = true;
						break;
					case Key.D:
						OnShowSubtitleOverlayClicked(null, new RoutedEventArgs());
						e.Handled = true;
						break;
					case Key.Add:
						// Font size is raised only while it is below 100 and lowered only while it
						// is above 0, so it stays within 0 to 100. From 99, one press gives 100
						// and further presses do nothing.
						if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub && mpvPlayer.SubFontSize < 100)
						{
							mpvPlayer.SubFontSize++;
							NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152004485), mpvPlayer.SubFontSize);
						}
						e.Handled = true;
						break;
					case Key.Subtract:
						if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub && mpvPlayer.SubFontSize > 0)
						{
							mpvPlayer.SubFontSize--;
							NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152004485), mpvPlayer.SubFontSize);
						}
						e.Handled = true;
						break;
					case Key.Up:
						// Ctrl+Up lowers SubPos and Ctrl+Down raises it, each within 0 to 100.
						// Both need loaded media with an added subtitle.
						if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub && mpvPlayer.SubPos > 0)
						{
							mpvPlayer.SubPos--;
							NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152004583), mpvPlayer.SubPos);
						}
						e.Handled = true;
						break;
					case Key.Down:
						if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub && mpvPlayer.SubPos < 100)
						{
							mpvPlayer.SubPos++;
							NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152004583), mpvPlayer.SubPos);
						}
						e.Handled = true;
						break;
					case Key.OemPeriod:
						if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub)
						{
							// Each press moves the delay by 0.1. Invariant culture keeps a period
							// as the decimal separator in the message whatever the system locale
							// is.
							mpvPlayer.SubDelay += 0.1;
							NotificationMessage = ResourceStringLoader.LookupString(1152004570) + mpvPlayer.SubDelay.ToString(CultureInfo.InvariantCulture) + ResourceStringLoader.LookupString(1152005683);
						}
						e.Handled = true;
						break;
					case Key.OemComma:
						if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub)
						{
							mpvPlayer.SubDelay -= 0.1;
							NotificationMessage = ResourceStringLoader.LookupString(1152004570) + mpvPlayer.SubDelay.ToString(CultureInfo.InvariantCulture) + ResourceStringLoader.LookupString(1152005683);
						}
						e.Handled = true;
						break;
				}
				return;
			}
			// Plain keys without Control held.
			switch (e.Key)
			{
				case Key.A:
					// The busy flag keeps a second A press from starting another lookup while one
					// is still awaiting the portal. It is cleared at the end of the block.
					if (!GetIsAccountInfoBusy())
					{
						SetIsAccountInfoBusy(true);
						// With no current URL, or a URL that contains the looked-up marker string,
						// no request is made and only the cached account info is shown. That only
						// happens when the cached info exists and has a non-empty expiry.
						if (!mpvPlayer.CurrentUrl.Any() || mpvPlayer.CurrentUrl.FastIndexOfString(ResourceStringLoader.LookupString(1152005688)) != -1)
						{
							if (GetAccountInfo() != null && GetAccountInfo().exp_date.Any())
							{
								// The cached message takes a short form with only the expiry while
								// the portal switch button is visible, and otherwise a full form
								// with status, expiry and connection counts.
								NotificationMessage = ((PortalSwitchButton.Visibility != Visibility.Visible) ? (ResourceStringLoader.LookupString(1152005677) + GetAccountInfo().status + ResourceStringLoader.LookupString(1152005662) + GetAccountInfo().exp_date + ResourceStringLoader.LookupString(1152005641) + GetAccountInfo().max_connections + ResourceStringLoader.LookupString(1152005728) + GetAccountInfo().active_cons) : (ResourceStringLoader.LookupString(1152005700) + GetAccountInfo().exp_date));
							}
						}
						else
						{
							var result = await ServiceLocator.GetPortalClient().GetUserInfoAsync(mpvPlayer.CurrentUrl, userAgent, default(CancellationToken));
							if (result != null)
							{
								// A numeric expiry is read as a Unix timestamp. For example, "0"
								// parses to 0 and is not converted, so the cached expiry is used,
								// or the fallback text if none is cached. Any non-numeric value
								// always gets the fallback text.
								if (result.exp_date.IsDigit())
								{
									long timestamp = result.exp_date.ParseLong();
									result.exp_date = ((timestamp > 0) ? timestamp.UnixTimeStampToString() : ((GetAccountInfo() != null && GetAccountInfo().exp_date.Any()) ? GetAccountInfo().exp_date : ResourceStringLoader.LookupString(1152002853)));
								}
								else
								{
									result.exp_date = ResourceStringLoader.LookupString(1152002853);
								}
								NotificationMessage = ResourceStringLoader.LookupString(1152005677) + result.status + ResourceStringLoader.LookupString(1152005662) + result.exp_date + ResourceStringLoader.LookupString(1152005641) + result.max_connections + ResourceStringLoader.LookupString(1152005728) + result.active_cons;
							}
							else if (GetAccountInfo() != null && GetAccountInfo().exp_date.Any())
							{
								NotificationMessage = ((PortalSwitchButton.Visibility != Visibility.Visible) ? (ResourceStringLoader.LookupString(1152005677) + GetAccountInfo().status + ResourceStringLoader.LookupString(1152005662) + GetAccountInfo().exp_date + ResourceStringLoader.LookupString(1152005641) + GetAccountInfo().max_connections + ResourceStringLoader.LookupString(1152005728) + GetAccountInfo().active_cons) : (ResourceStringLoader.LookupString(1152005700) + GetAccountInfo().exp_date));
							}
						}
						SetIsAccountInfoBusy(false);
					}
					e.Handled = true;
					break;
				case Key.C:
					ToggleDigitalClock(null, new RoutedEventArgs());
					e.Handled = true;
					break;
				case Key.D:
				{
					// The assignment flips the player's deinterlace flag and keeps the new value,
					// and the message reports that value.
					bool deinterlace = (mpvPlayer.IsDeinterlace = !mpvPlayer.IsDeinterlace);
					NotificationMessage = ResourceStringLoader.LookupString(1152005808) + (deinterlace ? ResourceStringLoader.LookupString(1152005779) : ResourceStringLoader.LookupString(1152005804));
					e.Handled = true;
					break;
				}
				case Key.Add:
					// Volume moves in steps of 5 and each step is checked against its bound before
					// it is applied.
					if (VolumePlayer <= 100.0)
					{
						VolumePlayer += 5.0;
					}
					e.Handled = true;
					break;
				case Key.Subtract:
					if (VolumePlayer >= 0.0)
					{
						VolumePlayer -= 5.0;
					}
					e.Handled = true;
					break;
				case Key.S:
					// Stop leaves fullscreen first unless the page is in browser mode, then stops
					// playback.
					if (screenMode != ScreenMode.Browser)
					{
						ToggleFullscreen();
					}
					OnStopClicked(sender, new RoutedEventArgs());
					e.Handled = true;
					break;
				case Key.F:
					ToggleFullscreen();
					e.Handled = true;
					break;
				case Key.M:
					ToggleMute(sender, new RoutedEventArgs());
					e.Handled = true;
					break;
				case Key.P:
					OnToggleOverlayClicked(sender, new RoutedEventArgs());
					e.Handled = true;
					break;
				case Key.L:
					SlidePlaylistPanel();
					e.Handled = true;
					break;
				// Unlike the number-key cases, this reset does not need loaded media. It zeroes
				// contrast, brightness, saturation and hue in the player and in the stored config.
				case Key.R:
					if (mpvPlayer != null)
					{
						mpvPlayer.Contrast = 0L;
						ConfigMng.Instance.Contrast = 0.0;
						mpvPlayer.Brightness = 0L;
						ConfigMng.Instance.Brightness = 0.0;
						mpvPlayer.Saturation = 0L;
						ConfigMng.Instance.Saturation = 0.0;
						mpvPlayer.Hue = 0L;
						ConfigMng.Instance.Hue = 0.0;
						// The sliders follow, so the next entry is not played with the old values.
						ContrastSlider.Value = BrightnessSlider.Value = SaturationSlider.Value = HueSlider.Value = 0;
						NotificationMessage = ResourceStringLoader.LookupString(1152005785);
					}
					e.Handled = true;
					break;
				// Keys 1 to 6 step contrast, brightness and saturation up and down by one. The
				// config and slider are then copied from the player's value, so all three show
				// what the player actually holds.
				case Key.D1:
					if (mpvPlayer.IsMediaLoaded)
					{
						mpvPlayer.Contrast++;
						ConfigMng.Instance.Contrast = mpvPlayer.Contrast;
						ContrastSlider.Value = mpvPlayer.Contrast;
						NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152005883), ConfigMng.Instance.Contrast);
					}
					e.Handled = true;
					break;
				case Key.D2:
					if (mpvPlayer.IsMediaLoaded)
					{
						mpvPlayer.Contrast--;
						ConfigMng.Instance.Contrast = mpvPlayer.Contrast;
						ContrastSlider.Value = mpvPlayer.Contrast;
						NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152005883), ConfigMng.Instance.Contrast);
					}
					e.Handled = true;
					break;
				case Key.D3:
					if (mpvPlayer.IsMediaLoaded)
					{
						mpvPlayer.Brightness++;
						ConfigMng.Instance.Brightness = mpvPlayer.Brightness;
						BrightnessSlider.Value = mpvPlayer.Brightness;
						NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152005853), ConfigMng.Instance.Brightness);
					}
					e.Handled = true;
					break;
				case Key.D4:
					if (mpvPlayer.IsMediaLoaded)
					{
						mpvPlayer.Brightness--;
						ConfigMng.Instance.Brightness = mpvPlayer.Brightness;
						BrightnessSlider.Value = mpvPlayer.Brightness;
						NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152005853), ConfigMng.Instance.Brightness);
					}
					e.Handled = true;
					break;
				case Key.D5:
					if (mpvPlayer.IsMediaLoaded)
					{
						mpvPlayer.Saturation++;
						ConfigMng.Instance.Saturation = mpvPlayer.Saturation;
						SaturationSlider.Value = mpvPlayer.Saturation;
						NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152005949), ConfigMng.Instance.Saturation);
					}
					e.Handled = true;
					break;
				case Key.D6:
					if (mpvPlayer.IsMediaLoaded)
					{
						mpvPlayer.Saturation--;
						ConfigMng.Instance.Saturation = mpvPlayer.Saturation;
						SaturationSlider.Value = mpvPlayer.Saturation;
						NotificationMessage = string.Format(ResourceStringLoader.LookupString(1152005949), ConfigMng.Instance.Saturation);
					}
					e.Handled = true;
					break;
				case Key.I:
					OnInfoToggleClicked(null, new RoutedEventArgs());
					e.Handled = true;
					break;
				// Up and Page Up both select the previous entry. Down and Page Down both play the
				// next one.
				case Key.Up:
					SelectPreviousEntry(false);
					e.Handled = true;
					break;
				case Key.Prior:
					SelectPreviousEntry(false);
					e.Handled = true;
					break;
				case Key.Down:
					PlayNextEntry(false);
					e.Handled = true;
					break;
				case Key.Next:
					PlayNextEntry(false);
					e.Handled = true;
					break;
				// Right and Left both seek by 5.0 and differ only in the boolean flag, false for
				// Right and true for Left, plus the message they show.
				case Key.Right:
					if (mpvPlayer.IsMediaLoaded)
					{
						await mpvPlayer.SeekAsync(5.0, false);
						NotificationMessage = ResourceStringLoader.LookupString(1152005917);
					}
					e.Handled = true;
					break;
				case Key.Left:
					if (mpvPlayer.IsMediaLoaded)
					{
						await mpvPlayer.SeekAsync(5.0, true);
						NotificationMessage = ResourceStringLoader.LookupString(1152006015);
					}
					e.Handled = true;
					break;
				// Backspace reuses the tab selection handler with the sender and new event args.
				case Key.Back:
					OnTabSelectionChanged(sender, new RoutedEventArgs());
					e.Handled = true;
					break;
				// Escape toggles fullscreen only outside browser mode.
				case Key.Escape:
					if (screenMode != ScreenMode.Browser)
					{
						ToggleFullscreen();
					}
					e.Handled = true;
					break;
				case Key.Return:
					PlaySelected();
					e.Handled = true;
					break;
				case Key.Space:
					TogglePlayPause(sender, new RoutedEventArgs());
					e.Handled = true;
					break;
				case Key.T:
					// The busy flag blocks overlapping snapshot attempts. The finally block clears
					// it even when the snapshot throws.
					if (!GetIsSnapshotBusy() && mpvPlayer.IsMediaLoaded)
					{
						SetIsSnapshotBusy(true);
						try
						{
							// When no location is set, a default under the user's Personal folder
							// is built from two looked-up path segments and saved in the config,
							// so later snapshots reuse it.
							if (ConfigMng.Instance.SnapshotsLocation.IsNullOrEmpty())
							{
								ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ResourceStringLoader.LookupString(1151995080), ResourceStringLoader.LookupString(1151995240));
							}
							// The file name comes from a timestamped path built from the folder
							// plus a looked-up name part and extension.
							mpvPlayer.TakeSnapshot(PathExtensions.GetTimestampedFilePath(ConfigMng.Instance.SnapshotsLocation, ResourceStringLoader.LookupString(1152005968), ResourceStringLoader.LookupString(1152005953)));
							NotificationMessage = ResourceStringLoader.LookupString(1152006071);
						}
						catch (Exception ex)
						{
							// The error is shown through the UI dispatcher using the context
							// created at the start of the method.
							errorContext.Exception = ex;
							DispatcherHelper.InvokeOnUI(errorContext.ShowError);
						}
						finally
						{
							SetIsSnapshotBusy(false);
						}
					}
					e.Handled = true;
					break;
				// This key sets the subtitle delay back to 0.0, undoing any Ctrl+period or
				// Ctrl+comma steps.
				case Key.Oem2:
					if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub)
					{
						mpvPlayer.SubDelay = 0.0;
						NotificationMessage = ResourceStringLoader.LookupString(1152006055);
					}
					e.Handled = true;
					break;
				// Without Control, period and comma set SubSeek to +1 or -1 instead of changing
				// the delay.
				case Key.OemPeriod:
					if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub)
					{
						mpvPlayer.SubSeek = 1;
						NotificationMessage = ResourceStringLoader.LookupString(1152006031);
					}
					e.Handled = true;
					break;
				case Key.OemComma:
					if (mpvPlayer.IsMediaLoaded && mpvPlayer.IsAddedSub)
					{
						mpvPlayer.SubSeek = -1;
						NotificationMessage = ResourceStringLoader.LookupString(1152006117);
					}
					e.Handled = true;
					break;
			}
		}

		/// <summary>
		/// Holds one live category and its list position so that ShowCategory can run later as a
		/// callback with no arguments.
		/// </summary>
		private sealed class CategoryLoadState
		{
			public int Index;

			public XtreamCategory Category;

			public LiveCategoryLoader Loader;

			internal void ShowCategory()
			{
				// The category becomes a Live-type M3UEntry on the page's liveItems, reached
				// through Loader.SourceLoader.Page. Its category_id is stored as a string and its
				// name as the title.
				Loader.SourceLoader.Page.liveItems.Add(new M3UEntry(Index, Category.category_name, null, null, Loader.LogoSize, Category.category_id.ToString(), null, null, 0, UrlTypeEnum.Live));
			}
		}

		/// <summary>
		/// Adds series categories from two kinds of source. Both paths wrap the category and index
		/// in a small context and run its add method on the UI thread.
		/// </summary>
		private sealed class SeriesCategoryLoader
		{
			public double LogoSize;

			public SeriesSourceLoader SourceLoader;

			internal async Task StartXtreamCategoryAsync(XtreamCategory category, int index)
			{
				CategoryEntryAdder entryAdder = new CategoryEntryAdder
				{
					Owner = this,
					Index = index,
					Category = category
				};
				// Send is the highest dispatcher priority, and the await keeps this task pending
				// until the entry has been added.
				await DispatcherHelper.RunAsyncOnUI(entryAdder.AddSeriesEntry, DispatcherPriority.Send);
			}

			internal async Task StartMagCategoryAsync(MagCategory category, int index)
			{
				CategoryItemContext itemContext = new CategoryItemContext
				{
					Loader = this,
					Index = index,
					Category = category
				};
				await DispatcherHelper.RunAsyncOnUI(itemContext.AddEntry, DispatcherPriority.Send);
			}
		}

		/// <summary>
		/// Links the wait dialog shown during a playlist file load to the cancel source on the page
		/// it is reached through via Owner.Owner.
		/// </summary>
		private sealed class FileOpenState
		{
			public PleaseWait WaitDialog;

			public OpenFileContext Owner;

			/// <summary>
			/// Cancels only when a source exists and has not already been cancelled, so a second
			/// click does not call Cancel again. The dialog is then closed through the UI
			/// dispatcher.
			/// </summary>
			internal void OnCancelClicked(object sender, RoutedEventArgs e)
			{
				if (Owner.Owner.listLoadCancel != null && !Owner.Owner.listLoadCancel.IsCancellationRequested)
				{
					Owner.Owner.listLoadCancel.Cancel();
				}
				DispatcherHelper.CheckBeginInvokeOnUI(CloseWaitDialog);
			}

			/// <summary>
			/// Clearing IsArcsActive before popping is what CloseWaitDialogAfterLoad checks to
			/// avoid popping a second page.
			/// </summary>
			internal void CloseWaitDialog()
			{
				WaitDialog.IsArcsActive = false;
				Owner.Owner.PopPage();
			}

			/// <summary>
			/// Owner.SearchText is passed as the file to load, along with the page's cancel token.
			/// </summary>
			internal async Task LoadPlaylistAsync()
			{
				ReplaceEntriesAction replaceAction = new ReplaceEntriesAction();
				replaceAction.Owner = this;
				replaceAction.Entries = await M3UFile.Instance.LoadFromFileAsync(Owner.SearchText, Owner.Owner.listLoadCancel.Token);
				// A null or empty result leaves the existing entries in place. Only a list with at
				// least one entry replaces them, on the UI thread.
				if (replaceAction.Entries != null && replaceAction.Entries.Count > 0)
				{
					await DispatcherHelper.RunAsyncOnUI(replaceAction.ReplaceEntries);
				}
				// The dialog is closed whether or not entries were loaded.
				DispatcherHelper.InvokeOnUI(CloseWaitDialogAfterLoad);
			}

			internal void CloseWaitDialogAfterLoad()
			{
				// A cancel has already popped the wait dialog, so the page under it is left.
				if (!WaitDialog.IsArcsActive)
					return;
				WaitDialog.IsArcsActive = false;
				Owner.Owner.PopPage();
			}
		}

		private sealed partial class SeriesLoader
		{
			public PlayerPage Owner;

			public PleaseWait WaitDialog;

			public int Level;

			public string Id;

			public string SeriesId;

			public string Title;
		}
	}
}
