using System.Windows;
using System.Windows.Controls;

namespace belreren.Pages.Other
{
    /// <summary>
    /// A busy overlay with a loading indicator and a cancel button.
    /// </summary>
    public partial class PleaseWait : Page
    {
        public PleaseWait()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler CancelClick;

        public bool IsArcsActive
        {
            get => Indicator.IsActive;
            set => Indicator.IsActive = value;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e) => CancelClick?.Invoke(this, e);
    }
}
