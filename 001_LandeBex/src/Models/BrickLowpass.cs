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
    /// Class describing a BrickLowpass
    /// </summary>
    [Serializable]
    [XmlType("BrickLowpass")]
    public class BrickLowpass : Filter
    {
        /// <summary>
        /// Constant string for type
        /// </summary>
        public const string type = "Brickwall Lowpass";

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        public BrickLowpass(KindEnum kind, int f_c, bool activated, IFilterParent parent) : base(kind, f_c, 0.707, 10, activated, parent)
        {
            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BrickLowpass(KindEnum kind, IFilterParent parent) : base(kind, 600, 0.707, 10, true, parent)
        {
            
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
            // q_max]. The response computed here ignores Q, so only the stored value changes.
            q -= deltaY * 0.001;
            if (q > q_max)
                q = q_max;
            else if (q < q_min)
                q = q_min;
        }

        /// <summary>
        /// the transfer function magnitude for BrickLowpass
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public override double transferFuncMagnitude(double f)
        {
            // An ideal brick-wall response: unity gain up to and including f_c, and 1e-7 (-140 dB)
            // above it, so the dB plot stays finite.
            if (f <= f_c) return 1;
            else return 1 / (Math.Pow(10, 7));
        }

        /// <summary>
        /// the transfer function phase for BrickLowpass
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public override double transferFuncPhase(double f)
        {
            // Zero phase is assumed at every frequency.
            return 0;
        }

        #region refreshing
        /// <summary>
        /// refreshes Biquad of BrickLowpass
        /// </summary>
        public override void refreshBiquad()
        {
        }

        /// <summary>
        /// refreshes Annotation of BrickLowpass
        /// </summary>
        public override void refreshAnnotation()
        {
            // Dragging the handle moves only the cutoff frequency; the fractional part of X is
            // rounded by Convert.ToInt32.
            this.Frequency = Convert.ToInt32(annotation.X);
            // The handle is pinned to 0 dB, the passband level.
            this.annotation.Y = 0;
        }
        #endregion

        #endregion
    }
}
