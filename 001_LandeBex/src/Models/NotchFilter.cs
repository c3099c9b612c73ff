using System;
using System.Numerics;

namespace LandeBex.Models
{
    /// <summary>
    /// Klasse für den Typ Notchfilter.
    /// </summary>
    [Serializable()]
    public class NotchFilter : Filter
    {
        public const String type = "Notch";

        public NotchFilter(KindEnum kind, int f_c, double q, bool activated, IFilterParent parent)
                    : base(kind, f_c, q, 0, activated, parent)
        {
            showGain = false;
            // Notch filters allow dragging Q up to 20, instead of the default 2.
            QualityFactorMin = 0.5;
            QualityFactorMax = 20;
        }

        public NotchFilter(KindEnum kind, IFilterParent parent) : base(kind, 1000, 0.707, 0, true, parent) 
        {
            showGain = false;
            QualityFactorMin = 0.5;
            QualityFactorMax = 20; 
        }

        /// <summary>
        /// Filtertyp als Stringwert
        /// </summary>
        public override String Type
        {
            get { return type; }
        }

        /// <summary>
        /// Bei vertikaler Bewegung wird die Güte des Filters verändert
        /// </summary>
        /// <param name="deltaY">Schritt bei Mausbewegung</param>
        public override void verticalChange(double deltaY)
        {
            // Same rule as the other Q-based filters, but within the wider notch limits.
            q -= deltaY * 0.001;
            if (q > q_max)
            {
                q = q_max;
            }
            else if (q < q_min)
            {
                q = q_min;
            }
        }

        /// <summary>
        /// Calculate the magnitude of the transfer function for a specific angular frequency.
        /// </summary>
        public override double transferFuncMagnitude(double f)
        {
            // Zero at f = f_c, so the plot in dB goes to −infinity at the centre frequency.
            return Math.Abs(Math.Pow(f_c, 2) - Math.Pow(f, 2)) / Math.Sqrt( Math.Pow( Math.Pow(f_c, 2) - Math.Pow(f, 2), 2 ) + Math.Pow(f * f_c / q, 2));
        }


        /// <summary>
        /// Calculate the phase of the transfer function for a specific angular frequency.
        /// </summary>
        public override double transferFuncPhase(double f)
        {
            if (kind == KindEnum.FIRFilter)
            {
                return 0;
            }
            // Jumps by π as it crosses f_c, where the denominator becomes zero.
            return -Math.Atan( f * f_c / q / (Math.Pow(f_c, 2) - Math.Pow(f, 2)) );
        }

        public override void refreshBiquad()
        {
            double linGain = Math.Pow(10, g / 40.0); // gain
            double w0 = 2 * Math.PI * f_c / F_s; // Grenzfrequenz
            double alpha = Math.Sin(w0) / (2 * q); // Q-Faktor
            // The zeros lie on the unit circle at w0, which gives full attenuation at f_c. Gain is
            // not used.
            double b0 = 1;
            double b1 = -2 * Math.Cos(w0);
            double b2 = 1;
            double a0 = 1 + alpha;
            double a1 = -2 * Math.Cos(w0);
            double a2 = 1 - alpha;
            biquad.setCoeffs(b0, b1, b2, a0, a1, a2);
            OnPropertyChanged("Biquad");
            OnPropertyChanged("BiquadToString");
        }

        public override void refreshAnnotation()
        {
            Frequency = Convert.ToInt32(annotation.X);
            // Y is pinned to 0 dB so that the notch handle stays on the 0 dB line rather than the
            // −infinity centre.
            annotation.Y = 0;
        }
    }
}
