using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using libmpv.Extensions;

namespace belreren.Classes
{
    /// <summary>
    /// Determines whether a string is null or empty.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Visibility))]
    public sealed class StringToVisibilityConverter : IValueConverter
    {
        #region Methods and Functions
        /// <summary>
        /// Determines whether a specified String object is null or an Empty string.
        /// </summary>
        /// <param name="value">The String value to test</param>
        /// <param name="targetType">Unused parameter.</param>
        /// <param name="parameter">Unused parameter.</param>
        /// <param name="culture">Unused parameter.</param>
        /// <returns><see cref="Visibility.Visible"/> if the <paramref name="value"/> parameter is a non-empty string; otherwise, <see cref="Visibility.Collapsed"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // IsNullOrEmpty() <- string extensions
            if (value is string str)
                return !str.IsNullOrEmpty() ? Visibility.Visible : Visibility.Collapsed;
            // Non-string values, including null, collapse the element rather than hiding it, so it
            // takes no layout space.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// This method is not being used.
        /// </summary>
        /// <param name="value">This parameter is not being used.</param>
        /// <param name="targetType">Unused parameter.</param>
        /// <param name="parameter">Unused parameter.</param>
        /// <param name="culture">Unused parameter.</param>
        /// <returns>This method is not being used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; the source is never updated.
            return Binding.DoNothing;
        }
        #endregion
    }
}
