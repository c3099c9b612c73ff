/*
 * Peaking filter with centre frequency, quality factor and gain in dB. Its quality factor is kept
 * between 0.5 and 20. It computes an analog magnitude and phase for plotting and digital biquad
 * coefficients for the sample rate F_s. With zero gain the two agree on a flat response.
 */
using System;


namespace LandeBex.Models
{
    [Serializable]
    [System.Xml.Serialization.XmlType("PeakFilter")]
    public class PeakFilter : Filter
    {
        public const String type = "Peak";
        public PeakFilter(Filter.KindEnum kind, Int32 f_c, Double q, Double g, bool activated, IFilterParent parent) : base(kind, f_c, q, g, activated, parent)
        {

            
            QualityFactorMin = 0.5;
            QualityFactorMax = 20.0;
        }

        /// <summary>
        /// Defaults: 1000 centre frequency, quality factor 0.707, 0 dB gain, activated.
        /// </summary>
        public PeakFilter(Filter.KindEnum kind, IFilterParent parent) : base(kind, 1000, 0.707, 0, true, parent)
        {
            QualityFactorMin = 0.5;
            QualityFactorMax = 20.0;
        }

        public override string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Dragging by 100 lowers the quality factor by 0.1. The result is then clamped into the
        /// q_min..q_max range.
        /// </summary>
        public override void verticalChange(double deltaY)
        {
            this.q -= deltaY * 0.001;
            if (this.q > this.q_max)
                this.q = this.q_max;
            else if (this.q < this.q_min)
                this.q = this.q_min;
        }

        /// <summary>
        /// c_b is 10^(g/40). At f equal to f_c the frequency-difference terms vanish and the ratio
        /// becomes c_b², which is 10^(g/20), the gain in dB. For example, g = 6 gives about 2.0.
        /// </summary>
        public override Double transferFuncMagnitude(Double f)
        {
            Double c_b = Math.Pow(10, g / 40);
            return Math.Sqrt(Math.Pow((Math.Pow(this.f_c, 2) - Math.Pow(f, 2)), 2) + Math.Pow((f * this.f_c * c_b / this.q), 2))
                    / Math.Sqrt(Math.Pow(Math.Pow(this.f_c, 2) - Math.Pow(f, 2), 2) + Math.Pow(((f * this.f_c) / (c_b * this.q)), 2));
        }

        public override Double transferFuncPhase(Double f)
        {
            // FIR kind filters report zero phase.
            if (this.kind == Filter.KindEnum.FIRFilter) return 0;
            Double c_b = Math.Pow(10, g / 40);
            return Math.Atan(f * this.f_c * c_b / this.q / (Math.Pow(this.f_c, 2) - Math.Pow(f, 2)))
                    - Math.Atan(f * this.f_c / (c_b * this.q) / (Math.Pow(this.f_c, 2) - Math.Pow(f, 2)));
        }

        public override void refreshBiquad()
        {
            // ALPHA is 10^(g/40), w_0 is the centre frequency in radians per sample, and alpha
            // widens as q falls. With g = 0, ALPHA is 1, so b0, b1, b2 equal a0, a1, a2 and the
            // biquad passes the signal unchanged.
            Double ALPHA = Math.Pow(10, this.g / 40);
            Double w_0 = 2.0 * Math.PI * this.f_c / this.F_s;
            Double alpha = Math.Sin(w_0) / (2.0 * this.q);

            Double b0 = 1 + alpha * ALPHA;
            Double b1 = -2 * Math.Cos(w_0);
            Double b2 = 1 - alpha * ALPHA;
            Double a0 = 1 + alpha / ALPHA;
            Double a1 = -2 * Math.Cos(w_0);
            Double a2 = 1 - alpha / ALPHA;

            this.biquad.setCoeffs(b0, b1, b2, a0, a1, a2);

            this.OnPropertyChanged("Biquad");
            this.OnPropertyChanged("BiquadToString");
        }

        /// <summary>
        /// Maps the annotation point back onto the filter. X becomes an integer frequency, rounding
        /// to even on .5, and Y becomes gain rounded to one decimal. The flag is true only during
        /// these two assignments.
        /// </summary>
        public override void refreshAnnotation()
        {
            this.refreshingAnnotation = true;
            this.Frequency = Convert.ToInt32(this.annotation.X);
            this.Gain = Math.Round(this.annotation.Y, 1);
            this.refreshingAnnotation = false;
        }
    }
}
