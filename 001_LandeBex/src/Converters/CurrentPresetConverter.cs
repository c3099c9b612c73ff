using System;
using System.Windows.Data;
using LandeBex.Models;

namespace LandeBex.Converters
{
    /// <summary>
    /// Shows a preset in the preset selector as its number and name, e.g. "3: Speech". Display
    /// only, so there is no reverse conversion; selecting sets CurrentPreset itself.
    /// </summary>
    public class CurrentPresetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Preset preset = value as Preset;
            return preset == null ? "" : preset.Number + ": " + preset.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
