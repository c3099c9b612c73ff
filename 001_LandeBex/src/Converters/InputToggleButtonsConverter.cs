using System;
using System.Collections.Generic;
using System.Windows.Data;
using LandeBex.Models;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LandeBex.Converters
{
    /// <summary>
    /// Builds one toggle per input for a single output, labelled A, B, C and so on, bound to that
    /// input's link to this output.
    /// </summary>
    public class InputToggleButtonsConverter : IMultiValueConverter
    {
        private string Number2String(int number, bool isCaps)
        {
            return ((char)((isCaps ? 65 : 97) + number)).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            Output output = values[0] as Output;
            // Only outputs whose parent is a MultiPreset have a link matrix, so any other output
            // gives null.
            if (output == null || output.Parent is MultiPreset ==false)
            {
                return null;
            }
            
            MultiPreset mp = output.Parent as MultiPreset;

            List<ToggleButton> result = new List<ToggleButton>();
            int outputIndex = output.Number - 1;
            // The label and link index use the position in the list, not input.Number, unlike the
            // matrix converters.
            int inputCount = 0;
            foreach (Input input in mp.Inputs)
            {
                
                ToggleButton tb = new ToggleButton();
                tb.Width = 25;
                tb.Margin = new System.Windows.Thickness(1, 1, 1, 1);
                tb.Content = Number2String(inputCount, true);
                // The path expects a DataContext with an Output property that refers to this same
                // output.
                Binding b = new Binding("Output.Parent.InputOutputLinks[" + inputCount + "][" + outputIndex + "].Val");
                b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                b.Mode = BindingMode.TwoWay;                
                tb.SetBinding(ToggleButton.IsCheckedProperty, b);
                result.Add(tb);
                inputCount += 1;
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
