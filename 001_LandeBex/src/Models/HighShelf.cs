using System;
using System.Numerics;

namespace LandeBex.Models
{
    /// <summary>
    /// Klasse für den Typ High-Shelf
    /// </summary>
    [Serializable()]
    public class HighShelf : Filter
    {
        public const String type = "High-Shelf";
        private static double g_min = -12;
        private static double g_max = 12;

        public HighShelf(KindEnum kind, int f_c, double q, double g, bool activated, IFilterParent parent)
            : base(kind, f_c, q, g, activated, parent)
        {
            // Repeats what the base constructor already assigned; refreshBiquad has already run
            // with these values.
            this.f_c = f_c;
            this.q = q;
            this.g = g;
            this.activated = activated;
        }

        public HighShelf(KindEnum kind, IFilterParent parent) 
            : base(kind, 1000, 0.707, 0, true, parent) { }

        /// <summary>
        /// Filtertyp als Stringwert
        /// </summary>
        public override String Type
        {
            get { return type; }
        }

        /// <summary>
        /// Bei vertikaler Bewegung wird die Verstärkung des Filters verändert
        /// </summary>
        /// <param name="deltaY">Schritt bei Mausbewegung</param>
        public override void verticalChange(double deltaY)
        {
            // 0.01 dB per drag unit, the opposite sign to deltaY, clamped to ±12 dB like the Gain
            // setter.
            g -= deltaY * 0.01;
            if (g > g_max)
            {
                g = g_max;
            }
            else if (g < g_min)
            {
                g = g_min;
            }
        }

        /// <summary>
        /// Calculate the magnitude of the transfer function for a specific angular frequency.
        /// </summary>
        public override double transferFuncMagnitude(double f)
        {
            // Amplitude A = 10^(g/40), so A² is the linear shelf gain. For example, g = +12 dB
            // gives A ≈ 1.995 and a high-frequency level of about 3.98.
            double linGain = Math.Pow(10, g / 40.0);
            return linGain * Math.Sqrt(Math.Pow(Math.Pow(f_c, 2) - linGain * Math.Pow(f, 2), 2) + Math.Pow(f * f_c * Math.Sqrt(linGain) / q, 2))
                        / Math.Sqrt(Math.Pow(linGain * Math.Pow(f_c, 2) - Math.Pow(f, 2), 2) + Math.Pow(f * f_c * Math.Sqrt(linGain) / q, 2));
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
            double linGain = Math.Pow(10, g / 40.0);
            if (linGain > 1)
            {
                // Between f_c/√A and √A·f_c the denominator of the first arctangent changes sign,
                // so π is added to keep the phase continuous.
                if (f >= f_c / Math.Sqrt(linGain) && f <= Math.Sqrt(linGain) * f_c)
                {
                    return Math.PI + Math.Atan(f * f_c * Math.Sqrt(linGain) / q / (Math.Pow(f_c, 2) - linGain * Math.Pow(f, 2)))
                                    - Math.Atan(f * f_c * Math.Sqrt(linGain) / q / (linGain * Math.Pow(f_c, 2) - Math.Pow(f, 2)));
                }
                return Math.Atan(f * f_c * Math.Sqrt(linGain) / q / (Math.Pow(f_c, 2) - linGain * Math.Pow(f, 2)))
                        - Math.Atan(f * f_c * Math.Sqrt(linGain) / q / (linGain * Math.Pow(f_c, 2) - Math.Pow(f, 2)));
            }
            // When A < 1, between √A·f_c and f_c/√A the denominator of the second arctangent
            // changes sign, so π is subtracted.
            if (f <= f_c / Math.Sqrt(linGain) && f >= Math.Sqrt(linGain) * f_c)
            {
                return -Math.PI + Math.Atan(f * f_c * Math.Sqrt(linGain) / q / (Math.Pow(f_c, 2) - linGain * Math.Pow(f, 2)))
                                - Math.Atan(f * f_c * Math.Sqrt(linGain) / q / (linGain * Math.Pow(f_c, 2) - Math.Pow(f, 2)));
            }
            return Math.Atan(f * f_c * Math.Sqrt(linGain) / q / (Math.Pow(f_c, 2) - linGain * Math.Pow(f, 2)))
                    - Math.Atan(f * f_c * Math.Sqrt(linGain) / q / (linGain * Math.Pow(f_c, 2) - Math.Pow(f, 2)));
        }

        /// <summary>
        /// Calculate a new biquad object corresponding to the filter properties
        /// </summary>
        public override void refreshBiquad()
        {
            // Cookbook high-shelf coefficients using the amplitude A = 10^(g/40); a0 is later used
            // to normalise.
            double linGain = Math.Pow(10, g / 40.0); // gain
            double w0 = 2 * Math.PI * f_c / F_s; // Grenzfrequenz
            double alpha = Math.Sin(w0) / (2 * q); // Q-Faktor
            double b0 = linGain * ( (linGain + 1) + (linGain - 1) * Math.Cos(w0) + 2 * Math.Sqrt(linGain) * alpha);
            double b1 = -2 * linGain * ((linGain - 1) + (linGain + 1) * Math.Cos(w0));
            double b2 = linGain * ((linGain + 1) + (linGain - 1) * Math.Cos(w0) - 2 * Math.Sqrt(linGain) * alpha);
            double a0 = (linGain + 1) - (linGain - 1) * Math.Cos(w0) + 2 * Math.Sqrt(linGain) * alpha;
            double a1 = 2 * ((linGain - 1) - (linGain + 1) * Math.Cos(w0));
            double a2 = (linGain + 1) - (linGain - 1) * Math.Cos(w0) - 2 * Math.Sqrt(linGain) * alpha;
            biquad.setCoeffs(b0, b1, b2, a0, a1, a2);
            OnPropertyChanged("Biquad");
            OnPropertyChanged("BiquadToString");
        }

        public override void refreshAnnotation()
        {
            Frequency = Convert.ToInt32(annotation.X);
            // The dragged Y is doubled to give the gain, then Y is snapped back to the computed
            // response. Both setters throw when a value is out of range.
            Gain = annotation.Y * 2;
            annotation.Y = 20 * Math.Log10(transferFuncMagnitude(Frequency));
        }

    }
}
