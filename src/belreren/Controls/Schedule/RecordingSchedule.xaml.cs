using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace belreren.Controls.Schedule
{
    /// <summary>
    /// The recording schedule form: a start and an end, each a date, hour and minute that can be switched on.
    /// </summary>
    public partial class RecordingSchedule : UserControl
    {
        /// <summary>
        /// Both events bubble, so an ancestor can handle them.
        /// </summary>
        public static readonly RoutedEvent ConfirmClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ConfirmClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));

        public static readonly RoutedEvent ResetClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ResetClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));

        public RecordingSchedule()
        {
            InitializeComponent();
            // Item i is the number i, so SelectedIndex is the hour or minute itself.
            StartHourBox.ItemsSource = EndHourBox.ItemsSource = Enumerable.Range(0, 24).ToArray();
            StartMinuteBox.ItemsSource = EndMinuteBox.ItemsSource = Enumerable.Range(0, 60).ToArray();
            // Must run after the item sources are set, since it selects by index into them.
            SetNewSchedule();
        }

        public event RoutedEventHandler ConfirmClick
        {
            add => AddHandler(ConfirmClickEvent, value);
            remove => RemoveHandler(ConfirmClickEvent, value);
        }

        public event RoutedEventHandler ResetClick
        {
            add => AddHandler(ResetClickEvent, value);
            remove => RemoveHandler(ResetClickEvent, value);
        }

        /// <summary>
        /// An empty picker counts as today.
        /// </summary>
        public DateTime StartDate => StartPicker.SelectedDate ?? DateTime.Today;

        public DateTime EndDate => EndPicker.SelectedDate ?? DateTime.Today;

        /// <summary>
        /// SelectedIndex is -1 with nothing selected; that reads as 0.
        /// </summary>
        public int StartHour => Math.Max(0, StartHourBox.SelectedIndex);

        public int StartMinute => Math.Max(0, StartMinuteBox.SelectedIndex);

        public int EndHour => Math.Max(0, EndHourBox.SelectedIndex);

        public int EndMinute => Math.Max(0, EndMinuteBox.SelectedIndex);

        /// <summary>
        /// An unset (null) check box counts as off.
        /// </summary>
        public bool IsStart => StartCheck.IsChecked == true;

        public bool IsEnd => EndCheck.IsChecked == true;

        /// <summary>
        /// Resets the form to the current time with start and end switched off.
        /// </summary>
        public void SetNewSchedule()
        {
            var now = DateTime.Now;
            StartPicker.SelectedDate = EndPicker.SelectedDate = now.Date;
            StartHourBox.SelectedIndex = EndHourBox.SelectedIndex = now.Hour;
            // E.g. at 14:07 both hour boxes select index 14 and both minute boxes index 7.
            StartMinuteBox.SelectedIndex = EndMinuteBox.SelectedIndex = now.Minute;
            // A fresh form sets neither a start nor an end until one is checked.
            StartCheck.IsChecked = EndCheck.IsChecked = false;
        }

        private void OnConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            // Marks the button's Click handled so it stops here; only this control's own event
            // travels further.
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(ConfirmClickEvent, this));
        }

        private void OnResetButtonClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(ResetClickEvent, this));
        }
    }
}
