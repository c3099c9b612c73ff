using System.Collections.Generic;
using System.Globalization;

namespace LandeBex.Cultures
{
    /// <summary>
    /// The cultures the interface is translated into and the switch between them. XAML reads the
    /// strings through x:Static when a window loads, so windows opened after the switch show it.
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

        public static void ChangeCulture(CultureInfo culture)
        {
            Properties.Resources.Culture = culture;
        }
    }
}
