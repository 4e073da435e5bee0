using System.Windows;
using System.Windows.Controls;

namespace belreren.Controls.Clock
{
    /// <summary>
    /// Interaction logic for DigitalClock.xaml
    /// </summary>
    public partial class DigitalClock : UserControl
    {
        #region Define Dependency Property

        /// <summary>
        /// Default 26.667 matches the default DigitalClockFontSize in the settings, so an unbound
        /// clock looks like a fresh install.
        /// </summary>
        public static readonly DependencyProperty ClockFontSizeProperty = DependencyProperty.Register(nameof(ClockFontSize), typeof(double), typeof(DigitalClock), new PropertyMetadata(26.667));

        // Using a DependencyProperty as the backing store for Hours.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HoursProperty = DependencyProperty.Register(nameof(Hours), typeof(int), typeof(DigitalClock), new PropertyMetadata(0));

        // Using a DependencyProperty as the backing store for Minutes.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register(nameof(Minutes), typeof(int), typeof(DigitalClock), new PropertyMetadata(0));

        // Using a DependencyProperty as the backing store for Seconds.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SecondsProperty = DependencyProperty.Register(nameof(Seconds), typeof(int), typeof(DigitalClock), new PropertyMetadata(0));

        #endregion

        #region Properties

        public double ClockFontSize
        {
            get => (double)GetValue(ClockFontSizeProperty);
            set => SetValue(ClockFontSizeProperty, value);
        }

        /// <summary>
        /// Values are shown with two digits by the XAML format; nothing limits the range, so 125
        /// renders as "125".
        /// </summary>
        public int Hours
        {
            get => (int) GetValue(HoursProperty);
            set => SetValue(HoursProperty, value);
        }

        public int Minutes
        {
            get => (int) GetValue(MinutesProperty);
            set => SetValue(MinutesProperty, value);
        }

        public int Seconds
        {
            get => (int) GetValue(SecondsProperty);
            set => SetValue(SecondsProperty, value);
        }

        #endregion
        
        /// <inheritdoc />
        /// <summary>
        /// Instantiates a new instance of the <see cref="T:belreren.Controls.Clock.DigitalClock" />.
        /// </summary>
        public DigitalClock()
        {
            InitializeComponent();
        }
    }
}
