using System;
using System.Linq;
using System.Xml.Serialization;
using LandeBex.Misc;
using MathNet.Numerics.Distributions;

namespace LandeBex.Models
{
    /// <summary>
    /// Enclosure class <c>PeakPhaseFilter</c> is part of Filter, which is an abstract class for filter classes with common functionality.
    /// </summary>
    public class PeakPhaseFilter : Filter
    {
        /// <summary>
        /// Type of this Filter, used when loading a document.
        /// </summary>
        public const string type = "Peak-Phase";

        /// <summary>
        /// Type of this Filter, used when loading a document.
        /// </summary>
        public override string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Constructor for PeakPhaseFilter.
        /// </summary>
        /// <param name="kind">PeakPhaseFilter kind. See Filter.KindEnum.</param>
        /// <param name="f_c">Initial center requency</param>
        /// <param name="q">Initial quality factor</param>
        /// <param name="g">Initial gain</param>
        /// <param name="activated">Boolean activated</param>
        /// <param name="parent">IFilterParent containing this PeakPhaseFilter</param>
        public PeakPhaseFilter(KindEnum kind, int f_c, double q, double g, bool activated, IFilterParent parent) :
            base(
                kind,
                f_c,
                q,
                g,
                activated,
                parent) { QualityFactorMin = 0.5; QualityFactorMax = 20; }

        /// <summary>
        /// Second constructor for PeakPhaseFilter.
        /// </summary>
        /// <param name="kind">Filter kind. See Filter.KindEnum.</param>
        /// <param name="parent">IFilterParent containing this PeakPhaseFilter</param>
        public PeakPhaseFilter(KindEnum kind, IFilterParent parent) :
            base(
                kind,
                1000,
                0.707,
                0.0,
                true,
                parent) { QualityFactorMin = 0.5; QualityFactorMax = 20; }

        /// <summary>
        /// Refreshes the annotation by changing the "Type" element of the OxyPlot.Annotation.
        /// </summary>
        public override void refreshAnnotation()
        {
            // since we have only one kind of Peak-Phase filter, we do not change anything
        }

        /// <summary>
        /// Refreshes the biquad by changing the Biquad.FilterType in the Biquad field of Filter, depending on the kind of the filter.
        /// </summary>
        public override void refreshBiquad()
        {
            ; // no Biquad for Peak-Phase Filter
        }
        /// <summary>
        /// Spectrum transfer Function:
        /// </summary>
        /// <param name="f">Frequency</param>
        public override double transferFuncMagnitude(double f)
        {
            // A phase-only filter: the magnitude is 1 at every frequency.
            return 1;
        }

        /// <summary>
        /// Phase transfer Function
        /// </summary>
        /// <param name="f">Frequency</param>
        public override double transferFuncPhase(double f)
        {
            double gr;
            double num = 1;
            // For a negative gain, |g| is used and the result is inverted, so cut and boost are
            // symmetric around zero.
            if (this.g < 0)
            {
                // g / 40 is the square root of the dB-to-amplitude ratio; g = 6 dB gives gr of
                // about 1.41.
                gr = Math.Pow(10.0, (Math.Abs(g) / 40.0));
                num = -1;
            }
            else
            {
                gr = Math.Pow(10.0, (g / 40.0));
            }

            // At f = f_c the expression becomes gr² - 1; with g = 0 it is 0 at every frequency.
            return num * Math.Sqrt(Math.Pow(Math.Pow(f_c, 2) - Math.Pow(f, 2), 2) + Math.Pow(f * f_c * gr / q, 2)) / Math.Sqrt(Math.Pow(Math.Pow(f_c, 2) - Math.Pow(f, 2), 2) + Math.Pow(f * f_c / (gr * q), 2)) - num;
        }

        /// <summary>
        /// Changes this PeakPhaseFilter's quality factor by subtracting the given value multiplied by <c>0.001</c> from it. Used when the user scrolls on the OxyPlot.
        /// </summary>
        /// <param name="deltaY">Value to be subtracted from quality factor</param>
        public override void verticalChange(double deltaY)
        {
            // q_new = q_old + Δq
            // hence:
            q -= (deltaY * 0.001);
            // Clamped to the limits set in the constructors, 0.5 to 20.
            if (q > q_max)
            {
                q = q_max;
            }
            else if (q < q_min)
            {
                q = q_min;
            }
        }
    }
}
