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
    /// Builds the routing matrix as flat grid children. Row 0 holds input headers, column 0 holds
    /// output names, and each cell toggles InputOutputLinks[input][output].
    /// </summary>
    public class RoutingMatrixConverter : IValueConverter
    {
        private string Number2String(int number, bool isCaps)
        {
            // 65 and 97 are 'A' and 'a', so index 0 becomes "A", 1 becomes "B", and so on. Past 25
            // it runs into punctuation.
            return ((char)((isCaps ? 65 : 97) + number)).ToString();
        }
        public object Convert(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            MultiDevice multiDevice = values as MultiDevice;
            if (multiDevice == null)
            {
                return null;
            }
            List<Object> results = new List<object>();
            foreach (Output output in multiDevice.CurrentPreset.Outputs)
            {
                int outputIndex = output.Number - 1;

                foreach (Input input in multiDevice.CurrentPreset.Inputs)
                {
                    int inputIndex = input.Number - 1;

                    // The header for each input is re-added for every output. Duplicates sit in
                    // the same row 0 cell, so only the last one shows.
                    TextBlock tb1 = new TextBlock();
                    tb1.TextAlignment = TextAlignment.Center;
                    tb1.Text = "In " + Number2String(inputIndex, true);
                    tb1.SetValue(Grid.RowProperty, 0);
                    // The column is the 1-based input number, which leaves column 0 for output
                    // names.
                    tb1.SetValue(Grid.ColumnProperty, input.Number);
                    results.Add(tb1);

                    ToggleButton tb2 = new ToggleButton();
                    tb2.Margin = new Thickness(1, 1, 1, 1);
                    tb2.SetValue(Grid.RowProperty, output.Number);
                    tb2.SetValue(Grid.ColumnProperty, input.Number);
                    // The links are indexed input first, then output, both 0-based.
                    Binding tb2Binding = new Binding("Setup.CurrentDevice.CurrentPreset.InputOutputLinks[" + inputIndex.ToString() + "][" + outputIndex.ToString() + "].Val");
                    tb2Binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    tb2Binding.Mode = BindingMode.TwoWay;
                    tb2.SetBinding(ToggleButton.IsCheckedProperty, tb2Binding);
                    results.Add(tb2);
                }

                TextBlock tb = new TextBlock();
                tb.FontWeight = FontWeights.Bold;
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.SetValue(Grid.RowProperty, output.Number);
                tb.SetValue(Grid.ColumnProperty, 0);
                Binding tbBinding = new Binding("Setup.CurrentDevice.CurrentPreset.Outputs[" + outputIndex.ToString() + "].Name");
                tbBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                tbBinding.Mode = BindingMode.TwoWay;
                tb.SetBinding(TextBlock.TextProperty, tbBinding);
                tb.Margin = new Thickness(0, 0, 3, 0);
                results.Add(tb);
            }
            return results;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
