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
    /// Class describes Allpass
    /// </summary>
    [Serializable]
    public class Allpass : Filter
    {
        /// <summary>
        /// Constant string for type
        /// </summary>
        public const string type = "Allpass";

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Allpass(KindEnum kind, int f_c, double q, bool activated, IFilterParent parent) :
            base(kind, f_c, q, 0, activated, parent)
        {
            // Gain is fixed at 0 and has no effect on an allpass, so it is hidden.
            ShowGain = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Allpass(KindEnum kind, IFilterParent parent) : base(kind, 1000, 0.707, 0, true, parent)
        {
            ShowGain = false;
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
        public override void verticalChange(double deltaY) { }

        /// <summary>
        /// the transfer function magnitude for Allpass
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public override double transferFuncMagnitude(double f)
        {
            // An allpass passes every frequency at unity gain, so only the phase varies.
            return 1;
        }

        /// <summary>
        /// the transfer function phase for allpass
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public override double transferFuncPhase(double f)
        {
            // This is the difference of two atan terms with the same denominator f_c² - f². At f =
            // f_c the denominator is 0 and both terms reach ±π/2, so the value jumps there.
            return Math.Atan((-1 * f * f_c / q) / (Math.Pow(f_c, 2) - Math.Pow(f, 2))) - Math.Atan((1 * f * f_c / q) / (Math.Pow(f_c, 2) - Math.Pow(f, 2)));
        }

        #region refreshing
        /// <summary>
        /// refreshes Biquad of Allpass
        /// </summary>
        public override void refreshBiquad()
        {
            // RBJ cookbook allpass: the numerator is the reversed denominator, giving unity
            // magnitude. For example, f_c = 1000, F_s = 48000 and q = 0.707 give omega_0 ≈ 0.1309
            // and alpha ≈ 0.0923.
            double omega_0 = 2.0 * Math.PI * f_c / F_s;
            double alpha = Math.Sin(omega_0) / (2.0 * q);
            double b_0 = 1 - alpha;
            double b_1 = -2 * Math.Cos(omega_0);
            double b_2 = 1 + alpha;
            double a_0 = 1 + alpha;
            double a_1 = -2 * Math.Cos(omega_0);
            double a_2 = 1 - alpha;

            // The coefficients are stored without normalisation; Biquad.ToString divides them by
            // a_0 for display.
            this.biquad.setCoeffs(b_0, b_1, b_2, a_0, a_1, a_2);
            OnPropertyChanged("Biquad");
            OnPropertyChanged("BiquadToString");
        }

        /// <summary>
        /// refreshes Annotation of Allpass
        /// </summary>
        public override void refreshAnnotation()
        {
            // Only the frequency can be dragged; the handle is pinned to 0 dB because the gain is
            // always unity.
            this.Frequency = Convert.ToInt32(annotation.X);
            this.annotation.Y = 0;
        }
        #endregion

        #endregion
    }
}
