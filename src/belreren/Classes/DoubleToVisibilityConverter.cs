using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace belreren.Classes
{
    /// <summary>
    /// Convert
    /// </summary>
    [ValueConversion(typeof(double), typeof(Visibility))]
    public sealed class DoubleToVisibilityConverter : IValueConverter
    {
        #region Methods and Functions
        /// <summary>
        /// Converts a double value to the specified UI <see cref="Visibility"/> expression.
        /// </summary>
        /// <param name="value">The converting value</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">Parameters</param>
        /// <param name="culture">The culture info</param>
        /// <returns>The visibility value</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values above 100 or below zero are hidden, so a range of 0 to 100 inclusive shows,
            // e.g. 100 is visible and 100.5 is hidden.
            if (value is double timeSpan)
                return timeSpan > 100 || timeSpan < 0 ? Visibility.Hidden : Visibility.Visible;
            // Any non-double input, including null or a boxed int, hides the element.
            return Visibility.Hidden;
        }

        /// <summary>
        /// Converts a UI <see cref="Visibility"/> expression to a double value.
        /// </summary>
        /// <param name="value">The converting value</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">Parameters</param>
        /// <param name="culture">The culture info</param>
        /// <returns>The double value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; writing back always yields 0.0 regardless of the visibility.
            return 0.0;
        }
        #endregion
    }
}
