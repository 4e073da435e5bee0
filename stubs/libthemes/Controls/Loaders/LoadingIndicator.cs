// Stand-in for the outside theme library: its busy indicator, shown only while IsActive is true.
using System.Windows;
using System.Windows.Controls;

namespace libthemes.Controls.Loaders
{
    public class LoadingIndicator : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(LoadingIndicator),
            new PropertyMetadata(false, (d, e) => ((LoadingIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public LoadingIndicator()
        {
            IsIndeterminate = true;
            Visibility = Visibility.Collapsed;
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }
    }
}
