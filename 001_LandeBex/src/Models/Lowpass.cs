using System;
using System.Numerics;

namespace LandeBex.Models
{
    /// <summary>
    /// Klasse für den Typ Tiefpass. Tiefpassfilter ist Synonym für Lowpass.
    /// </summary>
    [Serializable()]
    public class Lowpass : Filter
    {
        public const String type = "Lowpass";

        public Lowpass(KindEnum kind, int f_c, double q, bool activated, IFilterParent parent)
            : base(kind, f_c, q, 0, activated, parent) 
        {
            showGain = false; 
        }

        public Lowpass(KindEnum kind, IFilterParent parent)
            : base(kind, 1000, 0.707, 0, true, parent) 
        {
            showGain = false; 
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
            // The same Q drag rule as the highpass: Q rises when deltaY is negative, clamped to
            // q_min to q_max.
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
            // Analogue second-order lowpass response. It is 1 at DC and equals Q at f = f_c.
            return 1 / Math.Sqrt(Math.Pow(1 - Math.Pow(f / f_c, 2), 2) + Math.Pow(f / (q * f_c), 2));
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
            // Starts at 0 at DC and falls towards −π. The square root is NaN when Q is below 0.5.
            return -Math.Atan(q * (2 * f / f_c + Math.Sqrt(4 - 1 / Math.Pow(q, 2)))) - Math.Atan(q * (2 * f / f_c - 	Math.Sqrt(4 - 1 / Math.Pow(q, 2)))); 
        }

        public override void refreshBiquad()
        {
            // linGain is calculated here but not used by the lowpass coefficients.
            double linGain = Math.Pow(10, g / 40.0); // gain
            double w0 = 2 * Math.PI * f_c / F_s; // Grenzfrequenz
            double alpha = Math.Sin(w0) / (2 * q); // Q-Faktor
            // Cookbook lowpass coefficients; the overall gain at DC is 1 after dividing by a0.
            double b0 = (1 - Math.Cos(w0)) / 2;
            double b1 = 1 - Math.Cos(w0);
            double b2 = (1 - Math.Cos(w0)) / 2;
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
            annotation.Y = 20 * Math.Log10(transferFuncMagnitude(Frequency));
        }
    }
}
