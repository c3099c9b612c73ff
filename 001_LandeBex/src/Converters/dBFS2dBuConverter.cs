using System;
using System.Windows.Data;

namespace LandeBex.Converters
{
    /// <summary>
    /// Adds a fixed 8.4 dB offset to a dBFS value to get dBu. Display only, so there is no reverse
    /// conversion.
    /// </summary>
    public class dBFS2dBuConverter : IValueConverter
    {
        public object Convert(object _value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any IConvertible works (int, float, double). A non-convertible value throws
            // InvalidCastException.
            return ((IConvertible)_value).ToDouble(null) + 8.4;
        }

        public object ConvertBack(object _value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            throw new NotImplementedException();
        }
    }
}
