/*
 * Runs the page's asynchronous list loads as explicit async state machines, and uses small capture
 * classes to carry values into callbacks. Loading an entry may first ask for a PIN, then swaps in
 * fresh cancellation tokens, pushes a PleaseWait overlay and runs the entry load on the thread
 * pool. A portal reload shows an overlay that cannot be cancelled, plays a spin storyboard and
 * awaits the data service. A series refresh and a channel load fill the page's item lists and then
 * close their overlay. The parts share the page's listLoadCancel and logoLoadCancel tokens, and
 * they share the rule that an overlay is popped only while its IsArcsActive flag is still set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using libmpv.Extensions;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using static belreren.MainWindow;
using belreren.Pages.Other;

namespace PlayerPages
{
	public sealed partial class PlayerPage : Page, INotifyPropertyChanged, IComponentConnector
	{
		private partial struct LoadEntryStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// Holds 0 while suspended on the PIN dialog and 1 while suspended on the load task; it
			/// is set to -1 while running and to -2 once finished.
			/// </summary>
			public int State;

			/// <summary>
			/// A void builder has no caller to receive errors, so an exception passed to
			/// SetException is raised through the builder rather than returned.
			/// </summary>
			public AsyncVoidMethodBuilder Builder;

			public PlayerPage Owner;

			public string CategoryId;

			public string Title;

			/// <summary>
			/// Per-call state shared with the background load and the overlay's cancel handler; it
			/// is nulled on completion so the finished machine no longer references it.
			/// </summary>
			private LoadEntryContext context;

			private TaskAwaiter<MsgBoxResult> pinAwaiter;

			private TaskAwaiter loadAwaiter;

			void IAsyncStateMachine.MoveNext()
			{
				// The state is read once per resume, and owner is cached for the rest of this
				// step.
				int num = this.State;
				PlayerPage owner = this.Owner;
				try
				{
					TaskAwaiter loadWaiter = default(TaskAwaiter);
					// Stays true unless the PIN result is anything other than Ok; when false,
					// neither the load nor the final GetResult happens.
					bool load = true;
					if (num == 1)
					{
						loadWaiter = this.loadAwaiter;
						// The stored awaiter is cleared before use so the machine does not keep
						// the completed task alive.
						this.loadAwaiter = default(TaskAwaiter);
						this.State = num = -1;
					}
					else
					{
						TaskAwaiter<MsgBoxResult> pinWaiter = default(TaskAwaiter<MsgBoxResult>);
						bool askPin = true;
						if (num != 0)
						{
							// A first entry (state neither 0 nor 1) builds a fresh context from
							// the public fields set by the caller.
							this.context = new LoadEntryContext();
							this.context.Owner = this.Owner;
							this.context.CategoryId = this.CategoryId;
							// Any logo load still running is cancelled before a new entry starts,
							// so two loads never fill the live list at once.
							if (owner.logoLoadCancel != null && !owner.logoLoadCancel.IsCancellationRequested)
							{
								owner.logoLoadCancel.Cancel();
								owner.logoLoadCancel = null;
							}
							// An empty category id falls back to a fixed resource string, and that same
							// string also forces the PIN check below.
							if (this.context.CategoryId.IsNullOrEmpty())
							{
								this.context.CategoryId = ResourceStringLoader.LookupString(1152005098);
							}
							// An active filter is cleared so the new list is not shown through the
							// old filter text.
							if (owner.FilterText.Any())
							{
								owner.ClearFilter();
							}
							string pin = ConfigMng.Instance.Pin;
							// A PIN is asked only when one is configured and either the category id
							// equals the fallback string or the title contains one of four
							// resource strings, matched without regard to case.
							askPin = pin.Any() && (this.context.CategoryId == ResourceStringLoader.LookupString(1152005098) || this.Title.IndexOfAnyArrayInsensitive(new string[]
							{
								ResourceStringLoader.LookupString(1152004169),
								ResourceStringLoader.LookupString(1152004287),
								ResourceStringLoader.LookupString(1152004261),
								ResourceStringLoader.LookupString(1152004265)
							}) != -1);
							if (askPin)
							{
								pinWaiter = PinDialog.Show(pin, owner).GetAwaiter();
								if (!pinWaiter.IsCompleted)
								{
									this.State = num = 0;
									this.pinAwaiter = pinWaiter;
									// On first suspension the builder boxes this struct and calls
									// MoveNext again when the dialog finishes; returning here
									// skips SetResult.
									this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<MsgBoxResult>, PlayerPage.LoadEntryStateMachine>(ref pinWaiter, ref this);
									return;
								}
							}
						}
						else
						{
							pinWaiter = this.pinAwaiter;
							this.pinAwaiter = default(TaskAwaiter<MsgBoxResult>);
							this.State = num = -1;
						}
						if (askPin)
						{
							// Ok lets the load go on; No shows a notification and stops; any other
							// result stops with no message.
							MsgBoxResult result = pinWaiter.GetResult();
							if (result != MsgBoxResult.Ok)
							{
								if (result == MsgBoxResult.No)
								{
									owner.NotificationMessage = ResourceStringLoader.LookupString(1152004254);
								}
								load = false;
							}
						}
						if (load)
						{
							if (!this.Title.IsNullOrEmpty())
							{
								// The notification is the looked-up prefix followed by the title,
								// and it is skipped when the title is empty.
								owner.NotificationMessage = ResourceStringLoader.LookupString(1152004344) + this.Title;
							}
							// The previous list token is cancelled before it is replaced, so work
							// still holding the old token stops rather than writing into the lists
							// that are cleared below.
							if (owner.listLoadCancel != null && !owner.listLoadCancel.IsCancellationRequested)
							{
								owner.listLoadCancel.Cancel();
								owner.listLoadCancel = null;
							}
							owner.listLoadCancel = new CancellationTokenSource();
							// A new logo token replaces the one cancelled at the start, so logo
							// loading for the new list can be cancelled on its own.
							owner.logoLoadCancel = new CancellationTokenSource();
							this.context.WaitPage = new PleaseWait();
							// The overlay's cancel button is wired to the context, which owns the
							// token handling for this load.
							this.context.WaitPage.CancelClick += this.context.OnCancelClick;
							owner.PushPage(this.context.WaitPage);
							// The live column is hidden and its items are cleared before the load
							// starts, so old entries are not visible behind the overlay.
							owner.LiveColumn.Visibility = Visibility.Hidden;
							owner.liveItems.Clear();
							// The load runs on the thread pool under the new list token; a cancel
							// before it starts leaves the task cancelled, and GetResult below
							// rethrows that.
							loadWaiter = Task.Run(this.context.LoadAsync, owner.listLoadCancel.Token).GetAwaiter();
							if (!loadWaiter.IsCompleted)
							{
								this.State = num = 1;
								this.loadAwaiter = loadWaiter;
								this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, PlayerPage.LoadEntryStateMachine>(ref loadWaiter, ref this);
								return;
							}
						}
					}
					if (load)
					{
						// Rethrows any load exception, including a cancellation, into the catch,
						// which passes it to the builder.
						loadWaiter.GetResult();
					}
				}
				catch (Exception exception)
				{
					// -2 marks the machine as finished whether it ended in an error or completed.
					this.State = -2;
					this.context = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.context = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				this.Builder.SetStateMachine(stateMachine);
			}
		}

		/// <summary>
		/// Auto layout lets the runtime order the fields, since this struct is never marshalled.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private struct ReloadPortalStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// Holds 0 while suspended on ReloadAsync and -2 once finished.
			/// </summary>
			public int State;

			public AsyncVoidMethodBuilder Builder;

			public PlayerPage Owner;

			private PleaseWait waitPage;

			private TaskAwaiter awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				PlayerPage owner = this.Owner;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						this.waitPage = new PleaseWait();
						// The cancel button is hidden because the reload below runs with a default
						// token, which cannot be cancelled.
						this.waitPage.CancelButton.Visibility = Visibility.Hidden;
						owner.PushPage(this.waitPage);
						// If the storyboard resource is missing, the icon animation is skipped;
						// when it is found, a clone is started so the shared resource instance is
						// left unchanged.
						Storyboard storyboard = owner.GetResource<Storyboard>(ResourceStringLoader.LookupString(1152006087));
						if (storyboard != null)
						{
							storyboard.Clone().Begin(owner.ReloadIcon);
						}
						// default(CancellationToken) can never be cancelled, so this await ends
						// only when the data service finishes or throws.
						awaiter = ServiceLocator.GetDataService().ReloadAsync(default(CancellationToken)).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = num = 0;
							this.awaiter = awaiter;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, PlayerPage.ReloadPortalStateMachine>(ref awaiter, ref this);
							return;
						}
					}
					else
					{
						awaiter = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.State = num = -1;
					}
					awaiter.GetResult();
					// The overlay is popped after the reload; if ReloadAsync throws, it is popped
					// in the catch and the exception still goes to the void builder.
					this.waitPage.IsArcsActive = false;
					owner.PopPage();
				}
				catch (Exception exception)
				{
					// A null waitPage means the failure happened before the overlay was pushed, so
					// there is nothing to pop.
					if (this.waitPage != null)
						owner.PopPage();
					this.State = -2;
					this.waitPage = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.waitPage = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				this.Builder.SetStateMachine(stateMachine);
			}
		}

		/// <summary>
		/// Carries an index and a genre into a callback that appends one live entry built from
		/// them.
		/// </summary>
		private sealed class GenreCaptureContext
		{
			public int Index;

			public MagGenre Genre;

			public PlayerPage.LiveCategoryLoader Loader;

			internal void ShowGenre()
			{
				// The entry gets the genre title, the loader's logo size and the genre id
				// converted to a string, and it is typed Live.
				this.Loader.SourceLoader.Page.liveItems.Add(new M3UEntry(this.Index, this.Genre.title, null, null, this.Loader.LogoSize, this.Genre.id.ToString(), null, null, 0, UrlTypeEnum.Live));
			}
		}

		private sealed class CategoryEntryAdder
		{
			public int Index;

			public XtreamCategory Category;

			public PlayerPage.SeriesCategoryLoader Owner;

			/// <summary>
			/// Appends one Series entry to the page's series list, using the category name, the
			/// loader's logo size and the category id as a string.
			/// </summary>
			internal void AddSeriesEntry()
			{
				this.Owner.SourceLoader.Owner.seriesItems.Add(new M3UEntry(this.Index, this.Category.category_name, null, null, this.Owner.LogoSize, this.Category.category_id.ToString(), null, null, 0, UrlTypeEnum.Series));
			}
		}

		/// <summary>
		/// Carries a loaded entry list and its owning state into a callback that swaps the page's
		/// live list.
		/// </summary>
		private sealed class ReplaceEntriesAction
		{
			public List<M3UEntry> Entries;

			public PlayerPage.FileOpenState Owner;

			/// <summary>
			/// Replaces live items with the loaded list under the page's current list token, then
			/// disables the VOD tab and hides the live "more" button.
			/// </summary>
			internal void ReplaceEntries()
			{
				this.Owner.Owner.Owner.liveItems.ReplaceRange(this.Entries, this.Owner.Owner.Owner.listLoadCancel.Token);
				this.Owner.Owner.Owner.VodTab.IsEnabled = false;
				this.Owner.Owner.Owner.LiveMoreButton.Visibility = Visibility.Hidden;
			}
		}

		private sealed class SeriesPlaylistRefreshContext
		{
			public PlaylistData Data;

			public PlayerPage.SeriesLoader Owner;

			[AsyncStateMachine(typeof(PlayerPage.SeriesPlaylistRefreshContext.RefreshStateMachine))]
			internal Task RefreshAsync()
			{
				// Start runs MoveNext synchronously until the first await that is not yet
				// complete, then returns the builder's Task to the caller.
				PlayerPage.SeriesPlaylistRefreshContext.RefreshStateMachine stateMachine = default(PlayerPage.SeriesPlaylistRefreshContext.RefreshStateMachine);
				stateMachine.Builder = AsyncTaskMethodBuilder.Create();
				stateMachine.Owner = this;
				stateMachine.State = -1;
				stateMachine.Builder.Start<PlayerPage.SeriesPlaylistRefreshContext.RefreshStateMachine>(ref stateMachine);
				return stateMachine.Builder.Task;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct RefreshStateMachine : IAsyncStateMachine
			{
				public int State;

				public AsyncTaskMethodBuilder Builder;

				public PlayerPage.SeriesPlaylistRefreshContext Owner;

				private TaskAwaiter awaiter;

				void IAsyncStateMachine.MoveNext()
				{
					int num = this.State;
					PlayerPage.SeriesPlaylistRefreshContext refresh = this.Owner;
					try
					{
						TaskAwaiter awaiter;
						if (num != 0)
						{
							// Waits 5 ms; everything below runs only after this delay completes.
							awaiter = Task.Delay(5).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								this.State = num = 0;
								this.awaiter = awaiter;
								this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, PlayerPage.SeriesPlaylistRefreshContext.RefreshStateMachine>(ref awaiter, ref this);
								return;
							}
						}
						else
						{
							awaiter = this.awaiter;
							this.awaiter = default(TaskAwaiter);
							this.State = num = -1;
						}
						awaiter.GetResult();
						// Null Data, a null Entry or an empty Entry all take the else branch and
						// leave the series list untouched.
						if (refresh.Data != null && refresh.Data.Entry != null && refresh.Data.Entry.Count > 0)
						{
							// The series column is shown only while logos are shown and
							// seriesLevel is at least 4; otherwise it is collapsed.
							refresh.Owner.Owner.SeriesColumn.Visibility = ((!refresh.Owner.Owner.GetShowLogos() || refresh.Owner.Owner.seriesLevel < 4) ? Visibility.Collapsed : Visibility.Visible);
							// The list is cleared before ReplaceRange, so no entries from the
							// previous level remain.
							refresh.Owner.Owner.seriesItems.Clear();
							refresh.Owner.Owner.seriesItems.ReplaceRange(refresh.Data.Entry, refresh.Owner.Owner.listLoadCancel.Token);
						}
						else
						{
							// An empty or missing result puts seriesLevel back to the level that
							// was asked for, since the list shown is still that level's.
							refresh.Owner.Owner.seriesLevel = refresh.Owner.Level;
						}
						// A cancel has already popped the wait dialog, so the page under it is left.
						if (refresh.Owner.WaitDialog.IsArcsActive)
						{
							refresh.Owner.WaitDialog.IsArcsActive = false;
							refresh.Owner.Owner.PopPage();
						}
						// The playlist panel slides in only when it is not already visible, so a
						// refresh while it is shown does not animate it again.
						if (refresh.Owner.Owner.PlaylistGrid.Visibility != Visibility.Visible)
						{
							refresh.Owner.Owner.SlidePlaylistPanel();
						}
					}
					catch (Exception exception)
					{
						this.State = -2;
						this.Builder.SetException(exception);
						return;
					}
					this.State = -2;
					this.Builder.SetResult();
				}

				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
				{
					this.Builder.SetStateMachine(stateMachine);
				}
			}
		}

		private sealed class AudioDeviceContext
		{
			public string DeviceId;

			public PlayerPage Owner;

			/// <summary>
			/// Each menu item is checked only when its Uid equals DeviceId, so applied to every
			/// item it leaves just the matching device checked; objects that are not menu items are
			/// ignored.
			/// </summary>
			internal void UpdateMenuCheck(object e)
			{
				MenuItem mi = e as MenuItem;
				if (mi != null)
				{
					mi.IsChecked = (mi.Uid == this.DeviceId);
				}
			}

			internal void ApplyAudioDevice()
			{
				// Sends the chosen device id straight to the mpv player.
				this.Owner.mpvPlayer.AudioDevice = this.DeviceId;
			}
		}

		private sealed class LoadChannelsContext
		{
			public PlayerPage Owner;

			/// <summary>
			/// 1 means Url is a local file path; any other value means it is fetched over the
			/// network.
			/// </summary>
			public int SourceKind;

			public string Url;

			public string Name;

			public PleaseWait WaitPage;

			public string ChannelName;

			public double LogoSize;

			/// <summary>
			/// Cancel marks the list token and closes the overlay on the UI thread; a load that ends
			/// later calls CompleteLoading, which then finds the overlay closed.
			/// </summary>
			internal void OnCancelClick(object sender, RoutedEventArgs e)
			{
				if (this.Owner.listLoadCancel != null && !this.Owner.listLoadCancel.IsCancellationRequested)
				{
					this.Owner.listLoadCancel.Cancel();
				}
				// The overlay is closed through the dispatcher helper so the pop happens on the UI
				// thread, even though the load task may keep running until it notices the token.
				DispatcherHelper.CheckBeginInvokeOnUI(this.FinishLoading);
			}

			/// <summary>
			/// Unlike CompleteLoading, this pops without checking IsArcsActive; CompleteLoading
			/// relies on the flag cleared here.
			/// </summary>
			internal void FinishLoading()
			{
				this.WaitPage.IsArcsActive = false;
				this.Owner.PopPage();
			}

			[AsyncStateMachine(typeof(PlayerPage.LoadChannelsContext.LoadChannelsStateMachine))]
			internal Task LoadAsync()
			{
				PlayerPage.LoadChannelsContext.LoadChannelsStateMachine stateMachine = default(PlayerPage.LoadChannelsContext.LoadChannelsStateMachine);
				stateMachine.Builder = AsyncTaskMethodBuilder.Create();
				stateMachine.Owner = this;
				stateMachine.State = -1;
				stateMachine.Builder.Start<PlayerPage.LoadChannelsContext.LoadChannelsStateMachine>(ref stateMachine);
				return stateMachine.Builder.Task;
			}

			internal void CompleteLoading()
			{
				// A cancel has already popped the wait page, so the page under it is left.
				if (!this.WaitPage.IsArcsActive)
					return;
				this.WaitPage.IsArcsActive = false;
				this.Owner.PopPage();
			}

			internal void AddLiveEntry()
			{
				// The index is one past the current count; for example, with 3 items the new entry
				// gets index 4. The entry is typed Clipboard.
				this.Owner.liveItems.Add(new M3UEntry(this.Owner.liveItems.Count + 1, this.ChannelName, this.Url, null, this.LogoSize, null, null, null, 0, UrlTypeEnum.Clipboard));
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct LoadChannelsStateMachine : IAsyncStateMachine
			{
				/// <summary>
				/// Holds 0 while awaiting a file load, 1 while awaiting a URL load and 2 while
				/// awaiting the UI dispatch; -2 means finished.
				/// </summary>
				public int State;

				public AsyncTaskMethodBuilder Builder;

				public PlayerPage.LoadChannelsContext Owner;

				private PlayerPage.LoadedEntriesContext context;

				private TaskAwaiter<List<M3UEntry>> loadAwaiter;

				private TaskAwaiter dispatchAwaiter;

				void IAsyncStateMachine.MoveNext()
				{
					int num = this.State;
					PlayerPage.LoadChannelsContext owner = this.Owner;
					try
					{
						TaskAwaiter dispatchWaiter;
						if (num == 2)
						{
							dispatchWaiter = this.dispatchAwaiter;
							this.dispatchAwaiter = default(TaskAwaiter);
							this.State = num = -1;
							dispatchWaiter.GetResult();
						}
						else
						{
							TaskAwaiter<List<M3UEntry>> awaiter;
							// Both load kinds resume the same way, since they return the same
							// entry list type.
							if (num == 0 || num == 1)
							{
								awaiter = this.loadAwaiter;
								this.loadAwaiter = default(TaskAwaiter<List<M3UEntry>>);
								this.State = num = -1;
							}
							else
							{
								this.context = new PlayerPage.LoadedEntriesContext();
								this.context.Parent = owner;
								int num2;
								// SourceKind 1 reads a local file; any other value fetches a URL
								// with the page's user agent. Both use the list token, so a cancel
								// from the overlay stops them.
								if (owner.SourceKind == 1)
								{
									awaiter = M3UFile.Instance.LoadFromFileAsync(owner.Url, owner.Owner.listLoadCancel.Token).GetAwaiter();
									num2 = 0;
								}
								else
								{
									awaiter = M3UFile.Instance.LoadFromUrlAsync(owner.Url, owner.Owner.userAgent, owner.Owner.listLoadCancel.Token).GetAwaiter();
									num2 = 1;
								}
								if (!awaiter.IsCompleted)
								{
									this.State = num2;
									num = num2;
									this.loadAwaiter = awaiter;
									this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<List<M3UEntry>>, PlayerPage.LoadChannelsContext.LoadChannelsStateMachine>(ref awaiter, ref this);
									return;
								}
							}
							// The result is kept in the shared context so the UI-thread callback
							// can read it.
							this.context.Entries = awaiter.GetResult();
							// A null or empty result skips the UI dispatch and goes straight to
							// closing the overlay.
							if (this.context.Entries != null && this.context.Entries.Count > 0)
							{
								// Entries are added on the UI thread, because the bound item lists
								// belong to it.
								dispatchWaiter = DispatcherHelper.RunAsyncOnUI(this.context.AddEntries).GetAwaiter();
								if (!dispatchWaiter.IsCompleted)
								{
									this.State = num = 2;
									this.dispatchAwaiter = dispatchWaiter;
									this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, PlayerPage.LoadChannelsContext.LoadChannelsStateMachine>(ref dispatchWaiter, ref this);
									return;
								}
								dispatchWaiter.GetResult();
							}
						}
						// Reached only on success, whether or not entries were found; an exception
						// from the load or the dispatch goes to the catch instead.
						DispatcherHelper.InvokeOnUI(owner.CompleteLoading);
					}
					catch (Exception exception)
					{
						this.State = -2;
						this.context = null;
						this.Builder.SetException(exception);
						return;
					}
					this.State = -2;
					this.context = null;
					this.Builder.SetResult();
				}

				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
				{
					this.Builder.SetStateMachine(stateMachine);
				}
			}
		}
	}
}
