/*
 * Presents guide entries for one channel: its XAML binds to a collection of MagEpgItem entries, a
 * channel name and a font size held in dependency properties. A click on its cancel control is
 * turned into the bubbling CancelEpgClick routed event, which an ancestor can handle.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using belreren.M3U.Xtream.Entities;

namespace belreren.Controls.Epg
{
    /// <summary>
    /// Interaction logic for GuideChannelView.xaml
    /// </summary>
    public partial class GuideChannelView : UserControl
    {
        #region Dependency Property

        /// <summary>
        /// Starts as null, so the view shows no entries until a collection is bound or assigned.
        /// </summary>
        public static readonly DependencyProperty GuideSourceProperty = DependencyProperty.Register(nameof(GuideSource), typeof(ObservableCollection<MagEpgItem>), typeof(GuideChannelView), new PropertyMetadata(null));

        /// <summary>
        /// The default is written as 18.0 because WPF requires a default value of exactly the
        /// registered type; an int 18 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty GuideFontSizeProperty = DependencyProperty.Register(nameof(GuideFontSize), typeof(double), typeof(GuideChannelView), new PropertyMetadata(18.0));

        #endregion

        #region Routed Event
        
        /// <summary>
        /// Bubble routing lets any containing element handle the event through AddHandler or XAML
        /// without holding a reference to this control.
        /// </summary>
        public static readonly RoutedEvent CancelEpgClickEvent = EventManager.RegisterRoutedEvent(nameof(CancelEpgClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GuideChannelView));
        
        public event RoutedEventHandler CancelEpgClick
        {
            add => AddHandler(CancelEpgClickEvent, value);
            remove => RemoveHandler(CancelEpgClickEvent, value);
        }

        #endregion
        
        public static readonly DependencyProperty EpgChannelNameProperty = DependencyProperty.Register(nameof(EpgChannelName), typeof(string), typeof(GuideChannelView), new PropertyMetadata(null));
        
        public double GuideFontSize
        {
            get => (double) GetValue(GuideFontSizeProperty);
            set => SetValue(GuideFontSizeProperty, value);
        }

        public ObservableCollection<MagEpgItem> GuideSource
        {
            get => (ObservableCollection<MagEpgItem>)GetValue(GuideSourceProperty);
            set => SetValue(GuideSourceProperty, value);
        }

        public string EpgChannelName
        {
            get => (string) GetValue(EpgChannelNameProperty);
            set => SetValue(EpgChannelNameProperty, value);
        }
        
        public GuideChannelView()
        {
            InitializeComponent();
        }

        private void EpgCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Raises the event with this control as its source, so handlers can tell which guide
            // view sent it.
            RaiseEvent(new RoutedEventArgs(CancelEpgClickEvent, this));
        }
    }
}
