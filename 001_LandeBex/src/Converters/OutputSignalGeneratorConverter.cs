using System;
using System.Collections.Generic;
using System.Windows.Data;
using LandeBex.Models;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace LandeBex.Converters
{
    /// <summary>
    /// Produces a flat list of grid children: for each output, a name label in column 0 and a
    /// signal-generator toggle in column 1.
    /// </summary>
    public class OutputSignalGeneratorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            MultiDevice multiDevice = values[0] as MultiDevice;
            if (multiDevice == null)
            {
                return null;
            }
            List<Object> results = new List<object>();
            foreach (Output output in multiDevice.CurrentPreset.Outputs)
            {
                // Output numbers are 1-based. The index into the bound lists is 0-based.
                int outputIndex = output.Number - 1;

                TextBlock tb1 = new TextBlock();
                tb1.VerticalAlignment = VerticalAlignment.Center;
                tb1.Margin = new Thickness(0, 0, 10, 0);
                tb1.TextAlignment = TextAlignment.Center;
                // The path is resolved against the DataContext of the panel hosting the element,
                // so it must expose Setup.CurrentDevice.
                Binding tb1Binding = new Binding("Setup.CurrentDevice.CurrentPreset.Outputs[" + outputIndex.ToString() + "].Name");
                tb1Binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                tb1Binding.Mode = BindingMode.TwoWay;
                tb1.SetBinding(TextBlock.TextProperty, tb1Binding);
                // The row is the 1-based output number, which leaves row 0 free for a header.
                tb1.SetValue(Grid.RowProperty, output.Number);
                tb1.SetValue(Grid.ColumnProperty, 0);
                results.Add(tb1);

                ToggleButton tb2 = new ToggleButton();
                tb2.Margin = new Thickness(1, 1, 1, 1);
                tb2.SetValue(Grid.ColumnProperty, 1);
                tb2.SetValue(Grid.RowProperty, output.Number);
                
                Binding tb2Binding = new Binding("Setup.CurrentDevice.OutputSignalGeneratorLinks[" + outputIndex .ToString() + "].Val");
                tb2Binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                tb2Binding.Mode = BindingMode.TwoWay;                
                tb2.SetBinding(ToggleButton.IsCheckedProperty, tb2Binding);
                results.Add(tb2);                 
            }
            return results;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
