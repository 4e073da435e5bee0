/*
 * Displays a single MagEpgItem through its XAML; the item and its font size are dependency
 * properties so a parent can bind them, and the control holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using belreren.M3U.Xtream.Entities;

namespace belreren.Controls.Epg
{
    /// <inheritdoc cref="UserControl" />
    /// <summary>
    /// Interaction logic for GuideView.xaml
    /// </summary>
    public partial class GuideView : UserControl
    {
        #region Define Dependency Property
        
        /// <summary>
        /// Null by default, so nothing is shown until an item is bound or assigned.
        /// </summary>
        public static readonly DependencyProperty EpgSourceProperty = DependencyProperty.Register(nameof(EpgSource), typeof(MagEpgItem), typeof(GuideView), new PropertyMetadata(null));

        /// <summary>
        /// 18.0 must stay a double literal to match the registered type, or registration fails when
        /// the type loads.
        /// </summary>
        public static readonly DependencyProperty EpgFontSizeProperty = DependencyProperty.Register(nameof(EpgFontSize), typeof(double), typeof(GuideView), new PropertyMetadata(18.0));

        #endregion

        #region Properties
        
        public MagEpgItem EpgSource
        {
            get => (MagEpgItem)GetValue(EpgSourceProperty);
            set => SetValue(EpgSourceProperty, value);
        }

        public double EpgFontSize
        {
            get => (double)GetValue(EpgFontSizeProperty);
            set => SetValue(EpgFontSizeProperty, value);
        }
        #endregion
        
        /// <inheritdoc />
        /// <summary>
        /// Instantiates a new instance of <see cref="T:belreren.Controls.Epg.GuideView" />.
        /// </summary>
        public GuideView()
        {
            InitializeComponent();
        }
    }
}
