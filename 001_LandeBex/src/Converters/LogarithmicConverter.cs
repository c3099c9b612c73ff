using System;
using System.Windows.Data;

namespace LandeBex.Converters
{
    /// <summary>
    /// Maps a linear value to an integer slider position on a log scale and back. Position 0 is
    /// 19.8623, and each step multiplies by 10^0.00015015.
    /// </summary>
    public class LogarithmicConverter : IValueConverter
    {
        public object Convert(object _value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val;
            if (_value is IConvertible)
            {
                val = ((IConvertible)_value).ToDouble(null);
            }
            else
            {
                // A non-convertible value becomes 0, and log10(0) is -Infinity. Convert.ToInt32
                // then throws OverflowException.
                val = 0;
            }
            return System.Convert.ToInt32(Math.Log10(val / 19.8623) / 0.00015015);
        }

        public object ConvertBack(object _value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val;
            if (_value is IConvertible)
            {
                val = ((IConvertible)_value).ToDouble(null);
            }
            else
            {
                val = 0;
            }
            // Rounds to the nearest integer, so round trips are not exact. For example, position 0
            // gives 20, which maps back to position 20.
            return System.Convert.ToInt32(19.8623 * Math.Pow(10.0, 0.00015015 * val));
        }
    }
}
