using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LandeBex.Cultures
{
    /// <summary>
    /// The cultures the interface is translated into and the switch between them. XAML reads the
    /// strings through an ObjectDataProvider with the key "Resources" that calls
    /// GetResourceInstance; ChangeCulture refreshes it, so every bound string changes at once.
    /// </summary>
    public class CultureResources
    {
        /// <summary>
        /// German, English, Chinese and Korean, in the order of the language numbers 0 to 3.
        /// </summary>
        public static List<CultureInfo> SupportedCultures { get; } = new List<CultureInfo>
        {
            new CultureInfo("de-DE"),
            new CultureInfo("en-US"),
            new CultureInfo("zh-CN"),
            new CultureInfo("ko-KR")
        };

        public Properties.Resources GetResourceInstance()
        {
            return new Properties.Resources();
        }

        public static void ChangeCulture(CultureInfo culture)
        {
            Properties.Resources.Culture = culture;
            // Without the provider (no application resources yet) only code reads the new culture.
            (Application.Current?.TryFindResource("Resources") as ObjectDataProvider)?.Refresh();
        }
    }
}
