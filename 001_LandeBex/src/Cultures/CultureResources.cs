using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace LandeBex.Cultures
{
    /// <summary>
    /// The cultures the interface is translated into and the switch between them. XAML binds its
    /// strings through Instance (e.g. {Binding [Key], Source={x:Static cultures:CultureResources.Instance}});
    /// ChangeCulture tells those bindings, so open windows show the new language at once.
    /// </summary>
    public class CultureResources : INotifyPropertyChanged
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

        public static CultureResources Instance { get; } = new CultureResources();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string of the resource key in the current culture.
        /// </summary>
        public string this[string key] => Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);

        public static void ChangeCulture(CultureInfo culture)
        {
            Properties.Resources.Culture = culture;
            Instance.PropertyChanged?.Invoke(Instance, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
