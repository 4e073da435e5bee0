using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace belreren.Classes
{
    /// <summary>
    /// Converts between <see cref="bool"/> and <see cref="int"/>.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntegerToBoolConverter : IValueConverter
    {
        #region Methods and Functions
        /// <summary>
        /// Converts the specified value, which is expected to be an <see cref="int"/>, to <see langword="bool"/>.
        /// </summary>
        /// <param name="value">The value to process.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Parameters.</param>
        /// <param name="culture">The <see cref="CultureInfo" /> to use as the converter culture.</param>
        /// <returns>The processed <see langword="bool"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null maps to false. With a parameter only the value equal to it is true, so of several
            // radio-style bindings on one int property only the stored option is checked; without
            // one any positive value is true. A non-int boxed value throws InvalidCastException
            // because of the direct unboxing cast.
            return value != null && (parameter == null ? (int)value > 0 : (int)value == System.Convert.ToInt32(parameter, culture));
        }

        /// <summary>
        /// <para>Converts the specified value back.</para>
        /// <para>If converting back fails, will return <see cref="DependencyProperty.UnsetValue"/>.</para>
        /// </summary>
        /// <param name="value">The value to process.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Parameters.</param>
        /// <param name="culture">The <see cref="CultureInfo" /> to use as the converter culture.</param>
        /// <returns>The <paramref name="parameter"/>, if the value is <see langword="true"/>, or <see cref="DependencyProperty.UnsetValue"/> otherwise.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A false or null value leaves the source untouched by returning UnsetValue, so
            // unchecking never writes a value back.
            if (value == null || !(bool)value)
            {
                return DependencyProperty.UnsetValue;
            }

            // True writes the converter parameter back, which lets several radio-style bindings
            // share one int property with a different parameter each.
            return parameter;
        }
        #endregion
    }
}
