/*
 * Shows the saved accounts as a library and opens the player page over it in a frame added to
 * RootGrid. Settings load in a static initializer, and the constructor loads the accounts from
 * AccountStore and builds the view. Adding, editing or removing an account saves the whole list,
 * and add and edit also rebuild the view. Static helpers reach the window through Instance and
 * switch the screen mode, hide the library and remove the page. They also set the Windows thread
 * execution state, which keeps the display awake or lets the screen saver run. On closing, an open
 * player page is shut down first; only then are pending loads cancelled and the window size saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using belreren.Classes;
using belreren.Config;
using belreren.Events;
using belreren.Helpers;
using belreren.M3U;
using belreren.Pages.Library;
using PlayerPages;

namespace belreren
{
    /// <summary>
    /// The main window: the account library, and the player page shown over it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public enum ScreenMode
        {
            Full = 0,
            Fullscreen = 1,
            Browser = 2
        }

        /// <summary>
        /// Static field initializers run in text order, so the settings are loaded before Log,
        /// which takes them, is built on the next line.
        /// </summary>
        public static readonly SettingsMng ConfigMng = LoadSettings();

        public static readonly Logger Log = new Logger(ConfigMng);

        /// <summary>
        /// These are the Win32 ES_CONTINUOUS, ES_SYSTEM_REQUIRED and ES_DISPLAY_REQUIRED flags.
        /// With ES_CONTINUOUS a state lasts until the next call, so ES_CONTINUOUS alone clears the
        /// earlier request.
        /// </summary>
        private const uint EsContinuous = 0x80000000, EsSystemRequired = 0x1, EsDisplayRequired = 0x2;

        private static ScreenMode screenMode = ScreenMode.Browser;
        /// <summary>
        /// Holds the window state from before Browser was left. It is restored on the way back and
        /// saved on close, because the borderless modes change the real WindowState.
        /// </summary>
        private static WindowState browserState = WindowState.Normal;

        /// <summary>
        /// Cancelled in OnClosing, which stops poster loads and an account open still in progress.
        /// </summary>
        private readonly CancellationTokenSource closeCancel = new CancellationTokenSource();
        private List<Account> accounts = new List<Account>();
        private Frame pageFrame;
        /// <summary>
        /// Set during the awaited account open, so a second click cannot start another page before
        /// pageFrame is assigned.
        /// </summary>
        private bool opening;

        public MainWindow()
        {
            // The static helpers (SwitchState, HideContent, ShowContent, RemovePage) work through
            // Instance, so they need this window to have been constructed.
            Instance = this;
            // Catches exceptions that escape async void handlers on the UI thread, so that they
            // are logged instead of closing the program.
            Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
            InitializeComponent();
            Title = Constants.AppName;
            Width = ConfigMng.Instance.Width;
            Height = ConfigMng.Instance.Height;
            if (ConfigMng.Instance.IsMaximized)
                WindowState = WindowState.Maximized;
            // If the store fails to load, the list stays empty and the library is still shown
            // after the warning.
            try
            {
                accounts = AccountStore.Load(ConfigMng.RoamingDir);
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                MessageBox.Show(ex.Message, Constants.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            ShowAccounts();
        }

        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// Full is a borderless window, Fullscreen a borderless maximized one, Browser the normal window;
        /// any request made outside Browser goes back to Browser. Returns the new mode.
        /// </summary>
        public static ScreenMode SwitchState(ScreenMode mode)
        {
            // Example: from Browser while Maximized, asking for Fullscreen saves Maximized and
            // sets no border and NoResize. Any later call then returns to Browser with a border,
            // CanResize and Maximized again. Asking for Browser while already in Browser changes
            // nothing.
            var window = Instance;
            if (screenMode != ScreenMode.Browser)
                mode = ScreenMode.Browser;
            else if (mode == ScreenMode.Browser)
                return mode;
            else
                browserState = window.WindowState;
            screenMode = mode;
            window.WindowStyle = mode == ScreenMode.Browser ? WindowStyle.SingleBorderWindow : WindowStyle.None;
            window.ResizeMode = mode == ScreenMode.Fullscreen ? ResizeMode.NoResize : ResizeMode.CanResize;
            if (mode == ScreenMode.Fullscreen)
            {
                // Maximizing again after the style change makes the borderless window cover the taskbar.
                window.WindowState = WindowState.Normal;
                window.WindowState = WindowState.Maximized;
            }
            else
            {
                window.WindowState = browserState;
            }
            return mode;
        }

        /// <summary>
        /// Keeps both the system and the display awake until EnableScreenSaver resets the state
        /// with ES_CONTINUOUS alone.
        /// </summary>
        public static void DisableScreenSaver() => SetExecutionState(EsContinuous | EsSystemRequired | EsDisplayRequired);

        public static void EnableScreenSaver() => SetExecutionState(EsContinuous);

        public static void HideContent() => Instance.LibraryContent.Visibility = Visibility.Collapsed;

        public static void ShowContent() => Instance.LibraryContent.Visibility = Visibility.Visible;

        public static void RemovePage()
        {
            var window = Instance;
            // Does nothing when no page is open. Setting pageFrame to null is what lets
            // OpenPlayerAsync open a page again.
            if (window.pageFrame == null)
                return;
            window.RootGrid.Children.Remove(window.pageFrame);
            window.pageFrame.Content = null;
            window.pageFrame = null;
        }

        private static SettingsMng LoadSettings()
        {
            var settings = new SettingsMng();
            settings.LoadConfig();
            return settings;
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Only a missing kernel32 or a missing entry point is caught and logged; any other
        /// exception still propagates.
        /// </summary>
        private static void SetExecutionState(uint flags)
        {
            try
            {
                SetThreadExecutionState(flags);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Log.Write(ex.Message);
            }
        }

        private void ShowAccounts()
        {
            // AccountView picks 32-pixel rows in a StackPanel; otherwise tiles go in a WrapPanel.
            // A tile is AccountSize wide and 1.25 times as tall, so a size of 160 gives 160 by
            // 200.
            Panel panel = ConfigMng.Instance.AccountView ? new StackPanel() : new WrapPanel();
            foreach (var account in accounts)
            {
                if (ConfigMng.Instance.AccountView)
                {
                    var row = new AccountInLibraryList { Acc = account, AccountName = account.Name, Height = 32, Margin = new Thickness(0, 2, 0, 2) };
                    row.OnShowPlayerClick += OnShowPlayerClick;
                    row.OnEditClick += OnEditClick;
                    row.OnRemoveClick += OnRemoveClick;
                    panel.Children.Add(row);
                    continue;
                }
                var size = ConfigMng.Instance.AccountSize;
                var tile = new AccountInLibrary(account) { Width = size, Height = size * 1.25, Margin = new Thickness(6) };
                tile.OnShowPlayerClick += OnShowPlayerClick;
                tile.OnEditClick += OnEditClick;
                tile.OnRemoveClick += OnRemoveClick;
                panel.Children.Add(tile);
                if (!string.IsNullOrWhiteSpace(account.Poster))
                    LoadPoster(tile, account);
            }
            // The whole panel is replaced, so every rebuild attaches its handlers to new controls.
            AccountsView.Content = panel;
        }

        /// <summary>
        /// The method is async void, so every failure is caught here and only logged. The account's
        /// user agent is used if it is set; otherwise the player user agent from the settings is
        /// used.
        /// </summary>
        private async void LoadPoster(AccountInLibrary tile, Account account)
        {
            try
            {
                var userAgent = string.IsNullOrWhiteSpace(account.UserAgent) ? ConfigMng.Instance.PlayerUserAgent : account.UserAgent;
                tile.AccountPoster = await RemoteImageLoader.LoadImageAsync(account.Poster, userAgent, closeCancel.Token);
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// A failed save only warns; the in-memory list keeps the change.
        /// </summary>
        private void SaveAccounts()
        {
            try
            {
                AccountStore.Save(ConfigMng.RoamingDir, accounts);
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async Task OpenPlayerAsync(Account account)
        {
            // Only one player page at a time. A null account (the open player button) opens the
            // page with no playlist.
            if (opening || pageFrame != null)
                return;
            opening = true;
            Cursor = Cursors.Wait;
            try
            {
                var playlistData = account == null ? null : await ServiceLocator.OpenAccountAsync(account, closeCancel.Token);
                // If the window began closing during the await, the page is not added. The
                // exception is then logged, but no message is shown.
                closeCancel.Token.ThrowIfCancellationRequested();
                pageFrame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden, Content = new PlayerPage(account, playlistData) };
                RootGrid.Children.Add(pageFrame);
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                if (!closeCancel.IsCancellationRequested)
                    MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                opening = false;
                Cursor = null;
            }
        }

        /// <summary>
        /// A failed or cancelled portal load ends in the page's async handlers: it is logged (and a
        /// failure shown) instead of closing the program.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Write(e.Exception.ToString());
            e.Handled = true;
            // Cancellations are only logged; other failures are also shown to the user.
            if (!(e.Exception is OperationCanceledException))
                MessageBox.Show(this, e.Exception.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private async void OnShowPlayerClick(object sender, AccountEventArgs e) => await OpenPlayerAsync(e.Account);

        private async void OnOpenPlayerClick(object sender, RoutedEventArgs e) => await OpenPlayerAsync(null);

        private void OnEditClick(object sender, AccountEventArgs e)
        {
            if (!AccountForm.Edit(e.Account, this))
                return;
            SaveAccounts();
            ShowAccounts();
        }

        private void OnAddAccountClick(object sender, RoutedEventArgs e)
        {
            var account = new Account();
            if (!AccountForm.Edit(account, this))
                return;
            accounts.Add(account);
            SaveAccounts();
            ShowAccounts();
        }

        private void OnRemoveClick(object sender, AccountEventArgs e)
        {
            if (MessageBox.Show(this, "Remove " + e.Account.Name + "?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // The control is removed from the panel in place instead of rebuilding the view. The
            // cast relies on AccountsView.Content being the panel that ShowAccounts built.
            accounts.Remove(e.Account);
            SaveAccounts();
            ((Panel)AccountsView.Content).Children.Remove((UIElement)e.Control);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // An open player page closes first; it then finishes the shutdown through ApplicationShutdown.
            if (pageFrame?.Content is PlayerPage page)
            {
                e.Cancel = true;
                ApplicationShutdown.Requested = true;
                Dispatcher.BeginInvoke(new Action(page.ShutdownPlayer));
                return;
            }
            // In a borderless mode the remembered browserState is saved instead of the current
            // one. In the Normal state the live position and size are used; otherwise
            // RestoreBounds gives the normal-size bounds. Empty bounds leave the saved size as it
            // was.
            closeCancel.Cancel();
            var state = screenMode == ScreenMode.Browser ? WindowState : browserState;
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, ActualWidth, ActualHeight) : RestoreBounds;
            ConfigMng.Instance.IsMaximized = state == WindowState.Maximized;
            if (!bounds.IsEmpty)
            {
                ConfigMng.Instance.Width = bounds.Width;
                ConfigMng.Instance.Height = bounds.Height;
            }
            ConfigMng.SaveConfig();
        }
    }
}
