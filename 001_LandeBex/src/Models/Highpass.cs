using System;
using System.Numerics;

namespace LandeBex.Models
{
    /// <summary>
    /// Klasse für den Typ Hochekpass
    /// </summary>
    [Serializable()]
    public class Highpass : Filter
    {
        public const String type = "Highpass";

        public Highpass(KindEnum kind, int f_c, double q, bool activated, IFilterParent parent)
                 : base(kind, f_c, q, 0, activated, parent)
        {
            showGain = false;
        }

        public Highpass(KindEnum kind, IFilterParent parent) : base(kind, 1000, 0.707, 0, true, parent) 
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
            // A drag upward (negative deltaY) raises Q by 0.001 per unit, clamped to the range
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
            // Analogue second-order highpass response. At f = f_c the value is Q, so Q 0.707 gives
            // about −3 dB.
            return Math.Pow(f / f_c, 2) / Math.Sqrt(Math.Pow( 1 - Math.Pow(f / f_c, 2) , 2) + Math.Pow(f / (q * f_c), 2));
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
            // Sum of two arctangent terms of the analogue response, taken from π so the phase
            // starts near π at low frequency. The square root is NaN when Q is below 0.5.
            return Math.PI - Math.Atan(q * (2*f/f_c + Math.Sqrt( 4 - 1 / Math.Pow(q,2) ) ))
                        - Math.Atan(q * (2*f/f_c - Math.Sqrt( 4 - 1 / Math.Pow(q,2) ) ));
        }

        /// <summary>
        /// Calculate a new biquad object corresponding to the filter properties
        /// </summary>
        public override void refreshBiquad()
        {
            // linGain is calculated here but not used by the highpass coefficients.
            double linGain = Math.Pow(10, g / 40.0); // gain
            double w0 = 2 * Math.PI * f_c / F_s; // Grenzfrequenz
            double alpha = Math.Sin(w0) / (2 * q); // Q-Faktor
            double b0 = (1 + Math.Cos(w0)) / 2;
            double b1 = -(1 + Math.Cos(w0));
            double b2 = (1 + Math.Cos(w0)) / 2;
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
            // Frequency goes through its setter, so the value is validated, the biquad refreshed
            // and a message sent before Y is recomputed.
            annotation.Y = 20 * Math.Log10(transferFuncMagnitude(Frequency));
        }
    }
}
