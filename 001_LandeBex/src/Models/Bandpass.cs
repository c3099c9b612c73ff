using LandeBex.Enums;
using LandeBex.Interfaces;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Xml.Serialization;

namespace LandeBex.Models
{
    /// <summary>
    /// Class describing a Bandpass
    /// </summary>
    [Serializable]
    public class Bandpass : Filter
    {
        /// <summary>
        /// Constant string for type
        /// </summary>
        public const string type = "Bandpass";

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Bandpass(KindEnum kind, int f_c, double q, bool activated, IFilterParent parent) :
            base(kind, f_c, q, 0, activated, parent)
        {
            // Uses the backing field, unlike Allpass, so no change notification is raised during
            // construction.
            showGain = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Bandpass(KindEnum kind, IFilterParent parent) : base(kind, 1000, 0.707, 0, true, parent)
        {
            showGain = false;
        }
        #endregion

        #region properties
        public override string Type
        {
            get
            {
                return type;
            }
        }

        #endregion

        #region functions

        /// <summary>
        /// called when clicking on filter in the diagram of the frontend and moving the mouse vertically 
        /// </summary>
        /// <param name="deltaY"></param>
        public override void verticalChange(double deltaY)
        {
            // Dragging upward (negative deltaY) raises Q by 0.001 per unit, clamped to [q_min,
            // q_max]. A higher Q gives a narrower band.
            q -= deltaY * 0.001;
            if (q > q_max)
                q = q_max;
            else if (q < q_min)
                q = q_min;
        }

        /// <summary>
        /// the transfer function magnitude for Bandpass
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public override double transferFuncMagnitude(double f)
        {
            // Analogue bandpass magnitude (f·f_c/q) / sqrt((f_c² - f²)² + (f·f_c/q)²). It equals 1
            // at f = f_c and goes to 0 at 0 Hz and at high frequencies.
            return 1 / q * f * f_c / (Math.Sqrt(Math.Pow(Math.Pow(f_c, 2) - Math.Pow(f, 2), 2) + Math.Pow(f * f_c / q, 2)));
        }

        /// <summary>
        /// the transfer function phase for Bandpass
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public override double transferFuncPhase(double f)
        {
            // An FIR bandpass is drawn with zero phase. For IIR, sqrt(4q² - 1) is NaN when q <
            // 0.5, so the phase becomes NaN for such Q values.
            return kind == KindEnum.FIRFilter ? 0 : Math.PI / 2 - Math.Atan(2 * q * f / f_c + Math.Sqrt(4 * Math.Pow(q, 2) - 1)) - Math.Atan(2 * q * f / f_c - Math.Sqrt(4 * Math.Pow(q, 2) - 1));
        }

        #region refreshing
        /// <summary>
        /// refreshes Biquad of Bandpass
        /// </summary>
        public override void refreshBiquad()
        {
            double omega_0 = 2.0 * Math.PI * f_c / F_s;
            double alpha = Math.Sin(omega_0) / (2.0 * q);
            // RBJ cookbook bandpass with constant 0 dB peak gain: b = (alpha, 0, -alpha), so the
            // gain is zero at DC and at Nyquist.
            double b_0 = alpha;
            double b_1 = 0;
            double b_2 = -alpha;
            double a_0 = 1 + alpha;
            double a_1 = -2 * Math.Cos(omega_0);
            double a_2 = 1 - alpha;
            this.biquad.setCoeffs(b_0, b_1, b_2, a_0, a_1, a_2);
            OnPropertyChanged("Biquad");
            OnPropertyChanged("BiquadToString");
        }

        /// <summary>
        /// refreshes Annotation of Bandpass
        /// </summary>
        public override void refreshAnnotation()
        {
            this.Frequency = Convert.ToInt32(annotation.X);
            // Places the handle on the curve at f_c, which is 0 dB, because the magnitude is 1
            // there.
            this.annotation.Y = 20 * Math.Log10(transferFuncMagnitude(this.Frequency));
        }
        #endregion

        #endregion
    }
}
