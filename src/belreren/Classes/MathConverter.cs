using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace belreren.Classes
{
    /// <summary>
    /// Provides methods for mathematical calculations, especially when data bound (calculating height, etc...)
    /// </summary>
    public sealed class MathConverter : IValueConverter
    {
        #region Methods and Functions
        /// <summary>
        /// Parsing always uses the invariant culture so a parameter written in XAML as "0.5" reads
        /// the same on every locale.
        /// </summary>
        private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Gets or sets the operation the converter should perform.
        /// </summary>
        public MathOperation Operation { get; set; }

        /// <summary>
        /// Converts a value using the method specified in <see cref="Operation"/>.
        /// </summary>
        /// <param name="value">The value to process.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Parameters.</param>
        /// <param name="culture">The <see cref="CultureInfo" /> to use as the converter culture.</param>
        /// <returns>The processed result of type <see cref="double"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoConvert(value, parameter, Operation);
        }

        /// <summary>
        /// Does not do anything, simply returns <see cref="Binding.DoNothing"/>.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The first value.</param>
        /// <param name="parameter">The second value.</param>
        /// <param name="operation">The operation used in the conversion.</param>
        /// <returns>The result of the mathematical operation.</returns>
        private static object DoConvert(object value, object parameter, MathOperation operation)
        {
            // Missing, unset or database-null inputs leave the target unchanged instead of
            // computing with zero.
            if ((value == null) || (parameter == null) ||
                (value == DependencyProperty.UnsetValue) || (parameter == DependencyProperty.UnsetValue) ||
                (value == DBNull.Value) || (parameter == DBNull.Value))
            {
                return Binding.DoNothing;
            }

            // Unparsable strings or non-convertible types fall back to DoNothing instead of
            // throwing into the binding engine.
            try
            {
                var firstOperator = ToDouble(value);
                var secondOperator = ToDouble(parameter);

                switch (operation)
                {
                    case MathOperation.Add:
                        return firstOperator + secondOperator;

                    case MathOperation.Divide:
                        // Zero and negative divisors both skip the update, e.g. 300 with parameter
                        // 2 gives 150, with -2 nothing.
                        return secondOperator > 0 ? firstOperator / secondOperator : Binding.DoNothing;

                    case MathOperation.Multiply:
                        return firstOperator * secondOperator;

                    case MathOperation.Subtract:
                        return firstOperator - secondOperator;

                    // An unset or unknown Operation produces no value.
                    default:
                        return Binding.DoNothing;
                }
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Converts an object value to double.
        /// </summary>
        /// <param name="value">The value to process.</param>
        /// <returns>The double value.</returns>
        public static double ToDouble(object value)
        {
            // Null becomes 0.0; other values go through IConvertible, so strings must be
            // invariant-formatted numbers.
            return value == null ? 0.0 : System.Convert.ToDouble(value, InvariantCulture);
        }
        #endregion
    }
}
