using System;
using System.Windows.Data;
using LandeBex.Models;

namespace LandeBex.Converters
{
    public class ExpandedMultiConverter : IMultiValueConverter
    {
        private bool isExpanded;
        private object propertyValue;

        /// <summary>
        /// Turns a bool, double or int property into a bool meaning "active" (non-zero), for use as
        /// a toggle state.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            propertyValue = values[0];
            isExpanded = (bool)values[1];
            if (propertyValue is bool)
            {
                return (bool)propertyValue;
            }
            else
            if (propertyValue is double)
            {
                return (double)propertyValue != 0.0;
            }
            else
                if (propertyValue is int)
            {
                return (int)propertyValue != 0;
            }            
            else
            return new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Writes the property back unchanged and flips the stored expanded state, so each
            // toggle inverts expansion.
            return new object[] { propertyValue, !isExpanded };
        }
    }
}
