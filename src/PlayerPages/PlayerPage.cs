/*
 * Drives a playback page that pairs an mpv-based player with three browsable lists of entries for
 * live, video-on-demand and series content. The constructor reads saved settings, works out the
 * user agent and account details, and then, depending on the portal type, either starts background
 * loaders that fill the lists or wraps the playlist's entries directly. Each list is an observable
 * collection behind a ListCollectionView, and the search text swaps the filter predicate on
 * whichever tab is selected. Bindable properties raise change notifications, and the volume and
 * font setters also write back to ConfigMng. Busy flags that background work shares sit behind one
 * lock per flag.
 */
namespace PlayerPages {
    using System;
    using System.Windows;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using System.Collections;
    using System.Windows.Data;
    using System.Collections.Concurrent;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Threading;
    using System.Threading.Tasks;
    using libmpv.Player;
    using libmpv.Host;
    using libmpv.Collections;
    using libmpv.Extensions;
    using belreren.M3U.Models;
    using belreren.Helpers;
    using belreren.Classes;
    using belreren.M3U.Xtream.Entities;
    using static belreren.MainWindow;

    public sealed partial class PlayerPage : System.Windows.Controls.Page, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Created near the end of the constructor. VolumePlayer writes its Volume, so that setter
        /// must not run before the player exists.
        /// </summary>
        private IMpvPlayer mpvPlayer;
        /// <summary>
        /// Fixed length of 300 ms, stored as a WPF Duration so it can be handed to animations.
        /// </summary>
        private Duration fadeDuration = new System.Windows.Duration(TimeSpan.FromMilliseconds(300d));
        private DispatcherTimer seekTimer;
        private DispatcherTimer progressTimer;
        private DispatcherTimer infoTimer;
        private DispatcherTimer clockTimer;
        private DateTime lastPointerTime;
        private Point lastPointerPosition;
        private DispatcherTimer pointerTimer;
        private DispatcherTimer scheduleTimer;
        private CancellationTokenSource logoLoadCancel;
        private CancellationTokenSource listLoadCancel;
        private CancellationTokenSource playCancel;
        private MagEpgItem currentEpgItem;
        private String aspectRatio = ResourceStringLoader.LookupString(1152005177);
        private int seriesLevel = 1;
        private IList<belreren.M3U.Models.M3UEntry> liveEntries;
        private IList<belreren.M3U.Models.M3UEntry> vodEntries;
        private IList<belreren.M3U.Models.M3UEntry> seriesEntries;
        /// <summary>
        /// Collections that the three list views wrap. Each is created once, and each later call to
        /// the matching Load*Source method clears and refills it instead of replacing it.
        /// </summary>
        private ManualObservableCollection<belreren.M3U.Models.M3UEntry> liveItems;
        private ManualObservableCollection<belreren.M3U.Models.M3UEntry> vodItems;
        private ManualObservableCollection<belreren.M3U.Models.M3UEntry> seriesItems;
        private Storyboard fadeOutStoryboard;
        private Storyboard fadeInStoryboard;
        private ScreenMode screenMode;
        private bool isInitialized;
        /// <summary>
        /// Starts as a lookup-string default. The constructor replaces it only when the account
        /// supplies a non-empty agent, and readonly ensures nothing changes it after construction.
        /// </summary>
        private readonly String userAgent = ResourceStringLoader.LookupString(1152006484);
        /// <summary>
        /// Copied from the account only when the account has its own agent; in every other case the
        /// constructor sets it to false.
        /// </summary>
        private readonly bool forceUserAgent;
        /// <summary>
        /// One lock object per busy flag, so checking one flag never waits on the other two.
        /// </summary>
        private readonly Object snapshotLock = new Object();
        private readonly Object playLock = new Object();
        private readonly Object accountInfoLock = new Object();
        private PortalType portalType;
        private readonly IRelayCommand searchClearCommand;
        private NavigationState navigationState;
        private MagUserInfo accountInfo;
        private M3UEntry selectedEntry;
        private Boolean showLogos;
        private Boolean isPlayerSubscribed;
        private Boolean isSnapshotBusy;
        private Boolean isAccountInfoBusy;
        private Boolean isPlayBusy;
        private ListCollectionView liveView;
        private ListCollectionView vodView;
        private ListCollectionView seriesView;
        private String filter;
        private Boolean fullscreenState;
        private Boolean playlistVisible;
        private Boolean isPlayingState;
        private System.Windows.Visibility mediaVisibility = System.Windows.Visibility.Collapsed;
        private Boolean isMutedState;
        private Double positionSeconds;
        /// <summary>
        /// Starts at 100, while the position starts at 0 and both time labels share the same lookup
        /// text.
        /// </summary>
        private Double durationValue = 100;
        private String positionLabel = ResourceStringLoader.LookupString(1152005163);
        private String durationLabel = ResourceStringLoader.LookupString(1152005163);
        /// <summary>
        /// Field initializers run before the constructor body, so the saved volume is read here
        /// before the player is built.
        /// </summary>
        private Double volumeLevel = belreren.MainWindow.ConfigMng.Instance.Volume;
        /// <summary>
        /// Default only; the constructor overwrites it, and the clock size below, from ConfigMng
        /// through the property setters.
        /// </summary>
        private Double playerFontSize = 13.667;
        private Double digitalClockSize = 26.667;
        private String notificationText = String.Empty;
        private MagEpgItem epgNotificationItem;
        private ObservableCollection<MagEpgItem> epgItems;
        private Boolean isBuffering;
        private Boolean isResizing;
        private PropertyChangedEventHandler propertyChangedHandler;
        
        private bool isSeeking;

        /// <summary>
        /// A null account yields a bare page with only the live list and no portal features. With
        /// an account, playlist supplies the account info, the portal type and the entries.
        /// </summary>
        public PlayerPage(Account account, PlaylistData playlist) {
            // Must run first, because it creates the named elements (tabs, buttons, menu items)
            // and the resources that the lines below use.
            this.InitializeComponent();
            // Goes through the setters, so a saved size below 8 falls back to its default and that
            // default is written back to the config.
            PlayerFont = ConfigMng.Instance.PlayerFontSize;
            DigitalClockFontSize = ConfigMng.Instance.DigitalClockFontSize;
            SetShowLogos(ConfigMng.Instance.IsLogo);
            // The storyboards are looked up by resource key through GetResource, which throws if
            // the key or the type does not match.
            fadeOutStoryboard = GetResource<Storyboard>(ResourceStringLoader.LookupString(1152001370));
            fadeInStoryboard = GetResource<Storyboard>(ResourceStringLoader.LookupString(1152001231));
            if (account != null) {
                var shareUserAgent = account.UserAgent.TrimFast();

                // The agent is trimmed first, so an agent made only of whitespace counts as empty
                // and the default agent is kept.
                if (shareUserAgent.Any()) {
                    forceUserAgent = account.ForceUserAgent;
                    // Two different substrings are each replaced by the same third string before
                    // the result becomes the page's agent.
                    userAgent = shareUserAgent.Replace(ResourceStringLoader.LookupString(1151995155), ResourceStringLoader.LookupString(1151995162))
                        .Replace(ResourceStringLoader.LookupString(1151995138), ResourceStringLoader.LookupString(1151995162));
                }
                else {
                    forceUserAgent = false;
                }
                SetAccountInfo(playlist.AccountInfo);
                SetPortalType(playlist.EntryType);
                
                
                var v = GetAccountInfo();
                // An expiry made only of digits is read as a Unix timestamp and rewritten as
                // formatted text on the object that GetAccountInfo returns. A value of 0, or text
                // that is not all digits, is left as it was.
                if (v != null && v.exp_date.IsDigit())
                {
                    var unix = v.exp_date.ParseLong();

                    if (unix > 0)
                    {
                        v.exp_date = unix.UnixTimeStampToString();
                    }
                }
                
                // For Mac and UserPass portals, each list is loaded in the background only when
                // its source has items. An empty VOD or series source hides its tab and its more
                // button, while an empty live source hides only the more button.
                switch (GetPortalType()) {
                    case PortalType.Mac:
                    case PortalType.UserPass:
                        if (playlist.Entry != null && playlist.Entry.Count > 0) {
                            LoadLiveSource(playlist.Entry);
                        }
                        else {
                            LiveMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (playlist.VodCategories != null && playlist.VodCategories.Count > 0) {
                            LoadVodSource(playlist.VodCategories);
                        }
                        else {
                            VodTab.Visibility = System.Windows.Visibility.Collapsed;
                            VodMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (playlist.SeriesCategories != null && playlist.SeriesCategories.Count > 0) {
                            LoadSeriesSource(playlist.SeriesCategories);
                        }
                        else {
                            SeriesTab.Visibility = System.Windows.Visibility.Collapsed;
                            SeriesMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        // Hidden keeps the button's place in the layout under UserPass, while Mac
                        // portals show it.
                        PortalSwitchButton.Visibility = this.GetPortalType() == PortalType.UserPass ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                        break;
                    default:
                        // Other portal types wrap the playlist entries directly, with no
                        // background loader. The list is therefore ready at once, and the logo
                        // flag is cleared straight away.
                        liveItems = new ManualObservableCollection<belreren.M3U.Models.M3UEntry>(playlist.Entry);
                        LiveSourceCollectionView = new ListCollectionView(liveItems);
                        VodTab.Visibility = System.Windows.Visibility.Collapsed;
                        SeriesTab.Visibility = System.Windows.Visibility.Collapsed;
                        LiveMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                        VodMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                        SeriesMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                        CloseButton.Visibility = System.Windows.Visibility.Collapsed;
                        PortalSwitchButton.Visibility = System.Windows.Visibility.Hidden;
                        SetShowLogos(false);
                        break;
                }
                ChannelNameText.Text = account.Name;
            }
            else {
                // With no account, the header, the name, the portal switch, every more button, the
                // close button and the VOD and series tabs are hidden. Only the live tab remains,
                // and it is filled by the empty-collection fallback below.
                HeaderText.Visibility = System.Windows.Visibility.Collapsed;
                ChannelNameText.Visibility = System.Windows.Visibility.Collapsed;
                PortalSwitchButton.Visibility = System.Windows.Visibility.Collapsed;
                LiveMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                VodTab.Visibility = System.Windows.Visibility.Collapsed;
                SeriesTab.Visibility = System.Windows.Visibility.Collapsed;
                SeriesMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                CloseButton.Visibility = System.Windows.Visibility.Collapsed;
                VodMoreButton.Visibility = System.Windows.Visibility.Collapsed;
                SetShowLogos(false);
                forceUserAgent = false;
                SetPortalType(PortalType.None);
            }

            // The page starts in browser mode whatever tabs were hidden above.
            screenMode = ScreenMode.Browser;
            // ClearFilter runs when the command exposed as SearchBoxClearCommand is invoked.
            searchClearCommand = new RelayCommand(ClearFilter);
            // Track choice and fullscreen start disabled because nothing is playing when the page
            // is built.
            VideoTrackMenuItem.IsEnabled = false;
            AudioTrackMenuItem.IsEnabled = false;
            SubtitleTrackMenuItem.IsEnabled = false;
            FullscreenMenuItem.IsEnabled = false;

            // Covers the paths that never created a collection, such as a Mac portal whose Entry
            // list is empty. This keeps every view non-null, which FilterText relies on when it
            // sets a Filter.
            if (liveItems == null) {
                liveItems = new ManualObservableCollection<belreren.M3U.Models.M3UEntry>();
                LiveSourceCollectionView = new ListCollectionView(liveItems);
            }

            if (vodItems == null) {
                vodItems = new ManualObservableCollection<belreren.M3U.Models.M3UEntry>();
                VodSourceCollectionView = new ListCollectionView(vodItems);
            }

            if (seriesItems == null) {
                seriesItems = new ManualObservableCollection<belreren.M3U.Models.M3UEntry>();
                SeriesSourceCollectionView = new ListCollectionView(seriesItems);
            }
            // Volume is truncated to an integer, for example 37.8 becomes 37. Looping is off, and
            // playback starts as soon as media is opened.
            mpvPlayer = new MpvPlayer {
                Loop = false,
                Volume = (Int32) ConfigMng.Instance.Volume,
                AutoPlay = true,
                KeepOpen = libmpv.Player.Keepopen.KeepOpen.Yes
            };
            
            // All three timers run at Background priority and are created disabled, so nothing
            // ticks until they are started. Progress ticks every 500 ms, the schedule every 2 s
            // and info every 1 s.
            progressTimer = new DispatcherTimer(DispatcherPriority.Background) {
                Interval = TimeSpan.FromMilliseconds(500), IsEnabled = false
            };
            progressTimer.Tick += OnProgressTimerTick;
            
            scheduleTimer = new DispatcherTimer(DispatcherPriority.Background) {
                Interval = TimeSpan.FromSeconds(2), IsEnabled = false
            };
            scheduleTimer.Tick += OnSchedulerTick;
            
            infoTimer = new DispatcherTimer(DispatcherPriority.Background) {
                Interval = TimeSpan.FromSeconds(1), IsEnabled = false
            };
            infoTimer.Tick += OnInfoTimerTick;
        }

        private PortalType GetPortalType() {
            return portalType;
        }

        private void SetPortalType(PortalType e) {
            portalType = e;
        }

        /// <summary>
        /// Exposes the clear action so that the search box can bind to it.
        /// </summary>
        public IRelayCommand SearchBoxClearCommand => searchClearCommand;

        private NavigationState GetNavigationState() {
            return navigationState;
        }

        private void SetNavigationState(NavigationState e) {
            navigationState = e;
        }
        
        private MagUserInfo GetAccountInfo() {
            return accountInfo;
        }

        private void SetAccountInfo(MagUserInfo e) {
            accountInfo = e;
        }

        private M3UEntry GetSelectedEntry() {
            return selectedEntry;
        }

        private void SetSelectedEntry(M3UEntry e) {
            selectedEntry = e;
        }

        private Boolean GetShowLogos() {
            return showLogos;
        }

        private void SetShowLogos(Boolean e) {
            showLogos = e;
        }

        private Boolean GetIsPlayerSubscribed() {
            return isPlayerSubscribed;
        }

        private void SetIsPlayerSubscribed(Boolean e) {
            isPlayerSubscribed = e;
        }

        /// <summary>
        /// The snapshot, account-info and play busy flags are guarded by their own locks because
        /// background work reads and writes them. The logo and subscription flags have no lock and
        /// are plain field access.
        /// </summary>
        private Boolean GetIsSnapshotBusy() {
            // Reads the flag under the same lock that SetIsSnapshotBusy uses, so a reader never
            // interleaves with a write from another thread.
            lock (snapshotLock) {
                return isSnapshotBusy;
            }
        }

        private void SetIsSnapshotBusy(Boolean e) {
            lock (snapshotLock) {
                isSnapshotBusy = e;
            }
        }

        private Boolean GetIsAccountInfoBusy() {
            lock (accountInfoLock) {
                return isAccountInfoBusy;
            }
        }

        private void SetIsAccountInfoBusy(Boolean e) {
            lock (accountInfoLock) {
                isAccountInfoBusy = e;
            }
        }

        private Boolean GetIsPlayBusy() {
            lock (playLock) {
                return isPlayBusy;
            }
        }

        private void SetIsPlayBusy(Boolean e) {
            lock (playLock) {
                isPlayBusy = e;
            }
        }

        /// <summary>
        /// The setter casts to ListCollectionView, so any other ICollectionView throws
        /// InvalidCastException. It raises a change notification because the Load*Source methods
        /// can install a new view after bindings were made.
        /// </summary>
        public ICollectionView LiveSourceCollectionView {
            get {
                return liveView;
            }
            set {
                liveView = (ListCollectionView) value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005148));
            }
        }

        public ICollectionView VodSourceCollectionView {
            get {
                return vodView;
            }
            set {
                vodView = (ListCollectionView) value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005245));
            }
        }

        public ICollectionView SeriesSourceCollectionView {
            get {
                return seriesView;
            }
            set {
                seriesView = (ListCollectionView) value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005215));
            }
        }

        /// <summary>
        /// Only the view of the selected tab is touched. When neither the live tab nor the VOD tab
        /// is selected, the series view is changed, and the other views keep whatever predicate
        /// they already had.
        /// </summary>
        public String FilterText {
            get {
                return filter;
            }
            set {
                filter = value;
                var isLive = LiveTab.IsSelected;
                // A null or empty text removes the predicate, so the view shows every item again.
                if (filter.IsNullOrEmpty()) {
                    if (isLive) {
                        LiveSourceCollectionView.Filter = null;
                    }
                    else if (VodTab.IsSelected) {
                        VodSourceCollectionView.Filter = null;
                    }
                    else {
                        SeriesSourceCollectionView.Filter = null;
                    }
                }
                else if (isLive) {
                    // Each tab has its own match method, so the same text can be tested against
                    // different fields per content type.
                    LiveSourceCollectionView.Filter = MatchesLiveFilter;
                }
                else if (VodTab.IsSelected) {
                    VodSourceCollectionView.Filter = MatchesVodFilter;
                }
                else {
                    SeriesSourceCollectionView.Filter = MatchesSeriesFilter;
                }
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005310));
            }
        }

        /// <summary>
        /// This setter and the toggles and labels down to DurationTime only store the value and
        /// raise a notification; none of them acts on the player directly.
        /// </summary>
        public Boolean ToggleFullscreenState {
            get {
                return fullscreenState;
            }
            set {
                fullscreenState = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005293));
            }
        }

        public Boolean TogglePlaylist {
            get {
                return playlistVisible;
            }
            set {
                playlistVisible = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005249));
            }
        }

        public Boolean ToggleIsPlaying {
            get {
                return isPlayingState;
            }
            set {
                isPlayingState = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005372));
            }
        }

        public System.Windows.Visibility MediaLoadedVisibility {
            get {
                return mediaVisibility;
            }
            set {
                mediaVisibility = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005334));
            }
        }

        public Boolean ToggleIsMuted {
            get {
                return isMutedState;
            }
            set {
                isMutedState = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005322));
            }
        }

        public Double PositionPlayer {
            get {
                return positionSeconds;
            }
            set {
                positionSeconds = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005414));
            }
        }

        public Double DurationPlayer {
            get {
                return durationValue;
            }
            set {
                durationValue = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005393));
            }
        }

        public String PositionTime {
            get {
                return positionLabel;
            }
            set {
                positionLabel = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005388));
            }
        }

        public String DurationTime {
            get {
                return durationLabel;
            }
            set {
                durationLabel = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005497));
            }
        }

        /// <summary>
        /// Clamps to the range 0 to 100 before using the value. For example, 150 is stored, sent to
        /// the player and saved as 100, while -5 becomes 0.
        /// </summary>
        public Double VolumePlayer {
            get {
                return volumeLevel;
            }
            set {
                volumeLevel = value;
                if (volumeLevel < 0) {
                    volumeLevel = 0;
                }
                else if (volumeLevel > 100) {
                    volumeLevel = 100;
                }
                // The cast truncates, so 42.9 reaches the player as 42, while the field and the
                // config keep 42.9.
                mpvPlayer.Volume = (Int32) volumeLevel;
                // Raises an on-screen notice that shows the truncated volume through the
                // NotificationMessage setter.
                NotificationMessage = String.Format(ResourceStringLoader.LookupString(1152005462), (Int32) volumeLevel);
                // Writes back to the config on every change, so the next page starts at this
                // level.
                ConfigMng.Instance.Volume = volumeLevel;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005443));
            }
        }

        /// <summary>
        /// Values below 8 reset to 12.667 and not to the 13.667 field default. For example, 7
        /// becomes 12.667 while 8 is kept, and the result is saved to the config.
        /// </summary>
        public Double PlayerFont {
            get {
                return playerFontSize;
            }
            set {
                playerFontSize = value;
                if (playerFontSize < 8) {
                    playerFontSize = 12.667;
                }
                ConfigMng.Instance.PlayerFontSize = playerFontSize;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005552));
            }
        }

        /// <summary>
        /// Values below 8 reset to the 26.667 default. For example, 5 becomes 26.667, and the final
        /// value is saved to the config.
        /// </summary>
        public Double DigitalClockFontSize {
            get {
                return digitalClockSize;
            }
            set {
                digitalClockSize = value;
                if (digitalClockSize < 8) {
                    digitalClockSize = 26.667;
                }
                ConfigMng.Instance.DigitalClockFontSize = digitalClockSize;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152004718));
            }
        }

        /// <summary>
        /// Raises no change notification. The display goes through ShowNotification, which is
        /// handed to DispatcherHelper.CheckBeginInvokeOnUI, so the setter can be called from
        /// background threads.
        /// </summary>
        public String NotificationMessage {
            get {
                return notificationText;
            }
            set {
                notificationText = value;
                DispatcherHelper.CheckBeginInvokeOnUI(ShowNotification);
            }
        }

        /// <summary>
        /// The popup context carries both the item and this page. When OSD is turned off in the
        /// config, the setter returns before anything is scheduled.
        /// </summary>
        public MagEpgItem EpgNotification {
            get {
                return epgNotificationItem;
            }
            set {
                var context = new EpgPopupContext();
                context.Item = value;
                context.Page = this;
                if (!ConfigMng.Instance.IsOsd) {
                    return;
                }
                DispatcherHelper.CheckBeginInvokeOnUI(context.Show);
            }
        }

        /// <summary>
        /// Replacing the collection raises a notification. Adding or removing items inside it is
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<MagEpgItem> EpgListItems {
            get {
                return epgItems;
            }
            set {
                epgItems = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005551));
            }
        }

        public Boolean IsBuffering {
            get {
                return isBuffering;
            }
            set {
                isBuffering = value;
                OnPropertyChanged(ResourceStringLoader.LookupString(1152005532));
            }
        }

        /// <summary>
        /// The collection is created or cleared before the loader starts, so the bound view exists
        /// and is empty while loading runs.
        /// </summary>
        public void LoadLiveSource(IList e) {
            var loader = new LiveSourceLoader();
            loader.Page = this;
            loader.Categories = e;
            if (liveItems == null) {
                liveItems = new ManualObservableCollection<belreren.M3U.Models.M3UEntry>();
                LiveSourceCollectionView = new ListCollectionView(liveItems);
            }
            else {
                liveItems.Clear();
            }
            // Task.Run is not awaited, so the caller, including the constructor, continues while
            // the loader runs on the thread pool.
            Task.Run(loader.LoadCategoriesAsync);
        }

        /// <summary>
        /// Follows the same create-or-clear-then-start order as LoadLiveSource, but this loader
        /// takes Owner and Source and runs RunAsync.
        /// </summary>
        public void LoadVodSource(IList e) {
            var loader = new VodSourceLoader();
            loader.Owner = this;
            loader.Source = e;
            if (vodItems == null) {
                vodItems = new ManualObservableCollection<belreren.M3U.Models.M3UEntry>();
                VodSourceCollectionView = new ListCollectionView(vodItems);
            }
            else {
                vodItems.Clear();
            }
            Task.Run(loader.RunAsync);
        }

        /// <summary>
        /// Follows the same pattern for series categories, and its loader is also started without
        /// being awaited.
        /// </summary>
        public void LoadSeriesSource(IList e) {
            var loader = new SeriesSourceLoader();
            loader.Owner = this;
            loader.Categories = e;
            if (seriesItems == null) {
                seriesItems = new ManualObservableCollection<belreren.M3U.Models.M3UEntry>();
                SeriesSourceCollectionView = new ListCollectionView(seriesItems);
            }
            else {
                seriesItems.Clear();
            }
            Task.Run(loader.LoadCategoriesAsync);
        }

        /// <summary>
        /// FindResource searches this page and then its ancestors and application resources, and it
        /// throws when the key is missing. The cast throws InvalidCastException when the resource
        /// is not a T.
        /// </summary>
        private T GetResource<T>(String e) {
            return (T) this.FindResource(e);
        }
    }
}
