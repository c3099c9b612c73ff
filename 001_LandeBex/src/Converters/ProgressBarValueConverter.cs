using System;
using System.Windows.Data;

namespace LandeBex.Converters
{
    public class ProgressBarValueConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Two inputs: elapsed time and total time. Five inputs: elapsed, slider value,
            // practice flag, current total and repetitions. The result is a percentage.
            double inputTime = (double)value[0];            
            double progressBarFinish = 1.0;            
            if (value.Length > 2)
            {
                //multiple values
                double currentSliderValue = (double)value[1];
                bool isPracticeMode = (bool)value[2];
                double currentProgressTime = (double)value[3];
                int repetitions = (int)value[4];
                // In practice mode with repeats, progress is measured up to the slider position
                // when it comes before the full time. For example, elapsed 5 with slider 10 gives
                // 50.
                if (isPracticeMode && currentSliderValue < currentProgressTime && repetitions>1)
                {
                    progressBarFinish = currentSliderValue;
                }
                else
                {
                    progressBarFinish = currentProgressTime;
                }
            }
            else
            {
                progressBarFinish = (double)value[1];
            }           
            // A zero finish time gives Infinity or NaN, not an exception.
            return System.Convert.ToDouble(inputTime / progressBarFinish * 100.0);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
