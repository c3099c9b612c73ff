using System;
using System.Linq;
using System.Windows.Data;
using LandeBex.Models;
using LandeBex.Misc;

namespace LandeBex.Converters
{
    public class IIRFilterConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[1] true returns the equalizer's own filter list. False returns a new list without
        /// protected filters.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Equalizer eq = (Equalizer)values[0];
            bool listAll = System.Convert.ToBoolean(values[1]);
            if (listAll)
            {
                return eq.IIRFilters;
            }
            else
            {
                // A new list each time, so adding or removing items here does not change
                // eq.IIRFilters.
                MyBindingList<Filter> resList = new MyBindingList<Filter>();
                foreach (Filter filter in eq.IIRFilters.Where(f => !f.IsProtected))
                {
                    resList.Add(filter);
                }
                return resList;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
