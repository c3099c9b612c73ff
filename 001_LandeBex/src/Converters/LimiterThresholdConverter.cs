using System;
using System.Windows.Data;
using LandeBex.Models;
using LandeBex.Utilities;

namespace LandeBex.Converters
{
    /// <summary>
    /// Maps a limiter threshold to an integer slider step in dB below the limiter's maximum, and
    /// back. The parameter selects peak (0) or RMS (anything else).
    /// </summary>
    public class LimiterThresholdConverter : IMultiValueConverter
    {
        private Limiter currentLimiter;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double threshold = (double)values[0];
            Limiter limiter = (Limiter)values[1];
            int peakFlag = System.Convert.ToInt32(parameter);
            // ConvertBack has no limiter of its own, so it reuses the one kept from the last
            // Convert call.
            currentLimiter = limiter;

            int val;

            if (peakFlag == 0)  // set threshold for peak limiting
            {
                // 20*log10 gives dB relative to Peak_Maximum, and dividing by the step size gives
                // steps. The 1e-6 stops a value that lands exactly on a step from flooring one
                // step low through rounding error.
                val = (int) Math.Floor(1e-6 + Math.Log10(threshold / currentLimiter.Peak_Maximum) * 20.0 / Limiter.peak_range_step_size);
            }
            else                // set threshold for rms limiting
            {
                val = (int)Math.Floor(1e-6 + Math.Log10(threshold / currentLimiter.RMS_Maximum) * 20.0 / Limiter.rms_range_step_size);
            }
            return System.Convert.ToDouble(val);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            int opVal = System.Convert.ToInt32(value);
            double threshold;
            if (System.Convert.ToInt32(parameter) == 0) // handling PeakThreshold
            {
                // Inverse of Convert: step times step size gives dB, and 10^(dB/20) scales
                // Peak_Maximum. The limiter goes back unchanged as the second source value.
                threshold = currentLimiter.Peak_Maximum * Math.Pow(10.0, opVal * Limiter.peak_range_step_size / 20.0);
            }
            else
            {
                threshold = currentLimiter.RMS_Maximum * Math.Pow(10.0, opVal * Limiter.rms_range_step_size / 20.0);
            }
            return new object[] { threshold, currentLimiter };            
        }
    }
}
