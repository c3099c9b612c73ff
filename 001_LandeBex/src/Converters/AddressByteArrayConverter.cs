using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace LandeBex.Converters
{
    /// <summary>
    /// Shows a network address held as a byte array and parses it back: 4 bytes as dotted decimal
    /// ("192.168.2.2"), 6 bytes as colon-separated hex ("70:B3:D5:1F:00:00").
    /// </summary>
    public class AddressByteArrayConverter : IValueConverter
    {
        public object Convert(object _value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte[] bytes = _value as byte[];
            if (bytes == null)
            {
                return "";
            }
            if (bytes.Length == 6)
            {
                return string.Join(":", bytes.Select(b => b.ToString("X2")));
            }
            return string.Join(".", bytes);
        }

        public object ConvertBack(object _value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Text that is no address leaves the bound array as it is.
            string text = System.Convert.ToString(_value).Trim();
            bool isMAC = text.Contains(":");
            string[] parts = text.Split(isMAC ? ':' : '.');
            byte[] bytes = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!byte.TryParse(parts[i], isMAC ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return Binding.DoNothing;
                }
            }
            if (bytes.Length != (isMAC ? 6 : 4))
            {
                return Binding.DoNothing;
            }
            return bytes;
        }
    }
}
