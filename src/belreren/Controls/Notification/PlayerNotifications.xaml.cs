using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace belreren.Controls.Notification
{
    /// <summary>
    /// Shows the player's notification text over the video.
    /// </summary>
    public partial class PlayerNotifications : UserControl
    {
        public static readonly DependencyProperty NotificationTextProperty =
            DependencyProperty.Register(nameof(NotificationText), typeof(string), typeof(PlayerNotifications), new PropertyMetadata(string.Empty));

        private readonly DispatcherTimer hideTimer = new DispatcherTimer();

        public PlayerNotifications()
        {
            InitializeComponent();
            hideTimer.Tick += (s, e) =>
            {
                hideTimer.Stop();
                Visibility = Visibility.Collapsed;
            };
        }

        public string NotificationText
        {
            get => (string)GetValue(NotificationTextProperty);
            set => SetValue(NotificationTextProperty, value);
        }

        /// <summary>
        /// Shows a text for some seconds, set off to the right of a logo of the given size.
        /// </summary>
        public void Show(string text, int seconds, double logoSize)
        {
            NotificationText = text;
            TextBorder.Margin = new Thickness(logoSize, 0, 0, 0);
            Opacity = 1;
            Visibility = Visibility.Visible;
            hideTimer.Stop();
            hideTimer.Interval = TimeSpan.FromSeconds(Math.Max(1, seconds));
            hideTimer.Start();
        }
    }
}
