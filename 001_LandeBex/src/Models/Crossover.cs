using LandeBex.Enums;
using LandeBex.Interfaces;
using LandeBex.Properties;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace LandeBex.Models
{
    /// <summary>
    /// Describes LP- and HP-Filters
    /// </summary>
    [Serializable]
    public abstract class Crossover : Filter
    {

        /// <summary>
        /// is used for the construction of the filters
        /// </summary>
        static Dictionary<Tuple<CharacteristicEnum, int, int>, double> frequencies = new Dictionary<Tuple<CharacteristicEnum, int, int>, double>
        {
            {new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 4, 1), 0.719 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 4, 2), 1.39 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 6, 1), 0.676 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 6, 2),  1 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 6, 3), 1.479 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 8, 1), 0.661 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 8, 2), 0.829 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 8, 3), 1.206 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Butterworth, 8, 4), 1.512 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 4, 1), 0.978 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 4, 2), 1.797 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 6, 1), 1.063 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 6, 2), 1.431 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 6, 3), 2.447 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 8, 1), 1.164 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 8, 2), 1.381 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 8, 3), 1.963 },
{new Tuple<CharacteristicEnum, int, int>(CharacteristicEnum.Bessel, 8, 4), 2.992 }
        };

        #region properties
        /// <summary>
        /// Field for slope.
        /// </summary>
        protected SlopeEnum slope = SlopeEnum._12dbPerOctave;

        /// <summary>
        /// Field for characteristic
        /// </summary>
        protected CharacteristicEnum characteristic;

        /// <summary>
        /// the order of the filter
        /// </summary>
        protected int order;

        /// <summary>
        /// the slope of the filter
        /// </summary>
        public virtual SlopeEnum Slope
        {
            get
            {
                return slope;
            }
            set
            {
                // Changing the slope does not rebuild the sections; subclasses that override this
                // must do that.
                slope = value;
                OnPropertyChanged("Slope");
            }
        }

        /// <summary>
        /// Backing field for filters
        /// </summary>
        protected List<Filter> filters = new List<Filter>();

        /// <summary>
        /// returns list of filters
        /// </summary>
        public List<Filter> Filters
        {
            get { return this.filters; }
        }

        /// <summary>
        /// Characteristic of the crossover filter
        /// </summary>
        public CharacteristicEnum Characteristic
        {
            get { return this.characteristic; }
            set
            {
                this.characteristic = value;
                // Section indices start at 1, matching k in crossOverQualityFactor.
                int i = 1;
                foreach (Filter filter in this.filters)
                {
                    // The order must match the number of sections; otherwise k runs past the table
                    // and the default Q of 1 is returned.
                    filter.QualityFactor = crossOverQualityFactor(i, this.order, this.characteristic);
                    ++i;
                }
                // Second-order crossovers have a single section that keeps the main frequency, so
                // only higher orders recompute the section frequencies.
                if (this.order > 2)
                {
                    i = 1;
                    foreach (Filter filter in this.filters)
                    {
                        filter.Frequency = crossOverFrequency(i, this.order, this.characteristic, this.f_c);
                        ++i;
                    }
                }
                OnPropertyChanged("Characteristic");
                // refreshBiquad runs after the notification, so listeners may briefly see old
                // coefficients.
                refreshBiquad();
            }
        }

        /// <summary>
        /// Biquad of Crossover
        /// </summary>
        public override string BiquadToString
        {
            get
            {
                string temp = "";
                foreach (Filter filter in this.filters)
                {
                    // Sections with no biquad give an empty entry, but a separator line is still
                    // written.
                    temp += filter.Biquad?.ToString() + "\r";
                    temp += "---------------------------------------" + "\r\n";
                }
                return temp;
            }
        }

        /// <summary>
        /// the frequency of the crossover filter
        /// </summary>
        public override int Frequency
        {
            get { return this.f_c; }
            set
            {
                this.f_c = value;
                // With order 2 the list must hold at least one section, or this line throws.
                if (this.order == 2)
                {
                    this.filters[0].Frequency = this.f_c;
                }
                else
                {
                    int i = 1;
                    foreach (Filter filter in this.filters)
                    {
                        // crossOverFrequency returns f_c unchanged, so every section gets the same
                        // frequency.
                        filter.Frequency = crossOverFrequency(i, this.order, this.characteristic, this.f_c);
                        ++i;
                    }
                }
                refreshBiquad();
                OnPropertyChanged("Frequency");
            }
        }

        /// <summary>
        /// the quality factor of the crossover filter
        /// </summary>
        public override double QualityFactor
        {
            get { return this.q; }
            set
            {
                this.q = value;
                // Only at 12 dB/octave is the single section's Q user-controlled; at steeper
                // slopes the table sets the section Qs.
                if (this.slope == SlopeEnum._12dbPerOctave)
                {
                    this.filters[0].QualityFactor = value;
                }
                refreshBiquad();
                OnPropertyChanged("QualityFactor");
            }
        } 
        #endregion

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Crossover(KindEnum kind, int f_c, double q, bool activated, IFilterParent parent, CharacteristicEnum characteristic, int order) :
            base(kind, f_c, q, 0, activated, parent)
        {
            // An IIR crossover releases the IIR slot taken by the base constructor, because its
            // sections use slots of their own.
            if(kind == KindEnum.IIRFilter) parent.freeIIRNumber(this);
            // Q is hidden because the characteristic determines it, except at 12 dB/octave.
            ShowQualityFactor = false;
            ShowSlope = true;
            ShowGain = false;
            this.characteristic = characteristic;
            this.order = order;
        }
        #endregion

        #region functions

        /// <summary>
        /// the transfer function magnitude as product of the magnitudes of the filters
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public override double transferFuncMagnitude(double f)
        {
            // Sections are in cascade, so their magnitudes multiply. With no sections the result
            // is 1.
            return this.filters.Select(filter => filter.transferFuncMagnitude(f)).Aggregate(1.0, (x, y) => x * y);
        }

        /// <summary>
        /// the transfer function phase as sum of the phases of the filters
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public override double transferFuncPhase(double f)
        {
            // Cascaded phases add. With no sections the result is 0.
            return this.filters.Select(filter => filter.transferFuncPhase(f)).Sum();
        }

        /// <summary>
        /// called when clicking on filter in the diagram of the frontend and moving the mouse vertically 
        /// </summary>
        /// <param name="deltaY"></param>
        public override void verticalChange(double deltaY) { }

        /// <summary>
        /// hard coded table from the pdf
        /// </summary>
        /// <param name="_k"></param>
        /// <param name="_n"></param>
        /// <param name="characteristic"></param>
        /// <returns></returns>
        protected double crossOverQualityFactor(int _k, int _n, CharacteristicEnum characteristic)
        {
            double n = Convert.ToDouble(_n);
            double k = Convert.ToDouble(_k);
            switch (characteristic)
            {
                case CharacteristicEnum.Butterworth:
                    // Butterworth section Q, with n the order and k the section index. For n = 4
                    // it gives k = 1 → 0.541 and k = 2 → 1.307.
                    return 1 / (-2 * Math.Cos((2 * ((n / 2) + 1 - k) + n - 1) / (2 * n) * Math.PI));
                case CharacteristicEnum.Bessel:
                    // Bessel Qs are tabled only for orders 4, 6 and 8; other pairs fall through to
                    // 1.
                    switch (_n)
                    {
                        case 4:
                            switch (_k)
                            {
                                case 1: return 0.52;
                                case 2: return 0.81;
                            }
                            break;
                        case 6:
                            switch (_k)
                            {
                                case 1: return 0.51;
                                case 2: return 0.61;
                                case 3: return 1.02;
                            }
                            break;
                        case 8:
                            switch (_k)
                            {
                                case 1: return 0.51;
                                case 2: return 0.56;
                                case 3: return 0.71;
                                case 4: return 1.23;
                            }
                            break;
                    }
                    break;
                case CharacteristicEnum.LinkwitzRiley:
                    switch (_n)
                    {
                        case 4:
                            switch (_k)
                            {
                                // An order-4 Linkwitz-Riley is two cascaded second-order
                                // Butterworth sections, each with Q = 0.707.
                                case 1: return 1 / Math.Sqrt(2);
                                case 2: return 1 / Math.Sqrt(2);
                            }
                            break;
                        case 6:
                            switch (_k)
                            {
                                // Order-6 Linkwitz-Riley reuses the order-4 Butterworth Qs, 0.541
                                // and 1.307, plus a 0.707 section.
                                case 1: return crossOverQualityFactor(1, 4, CharacteristicEnum.Butterworth);
                                case 2: return crossOverQualityFactor(2, 4, CharacteristicEnum.Butterworth);
                                case 3: return 1 / Math.Sqrt(2);
                            }
                            break;
                        case 8:
                            switch (_k)
                            {
                                // Order-8 Linkwitz-Riley is order-4 Butterworth squared, so each Q
                                // appears twice.
                                case 1: return crossOverQualityFactor(1, 4, CharacteristicEnum.Butterworth);
                                case 2: return crossOverQualityFactor(1, 4, CharacteristicEnum.Butterworth);
                                case 3: return crossOverQualityFactor(2, 4, CharacteristicEnum.Butterworth);
                                case 4: return crossOverQualityFactor(2, 4, CharacteristicEnum.Butterworth);
                            }
                            break;
                    }
                    break;
                case CharacteristicEnum.Tschebyscheff:
                    // eps = 0.5 fixes the ripple; mu = asinh(1/eps)/n, written here with a log.
                    double eps = 0.5;
                    double my = 1 / n * Math.Log(1 / eps + Math.Sqrt(1 + Math.Pow(1 / eps, 2)));

                    double nominator = 1 / (Math.Pow(Math.Cosh(my), 2) - Math.Pow(Math.Cos((2 * k - 1) * Math.PI / (2 * n)), 2));
                    double denominator = 2 * nominator * Math.Sinh(my) * Math.Cos((2 * k - 1) * Math.PI / (2 * n));
                    // Section Q from the Chebyshev pole position; k beyond n/2 gives other poles,
                    // which can make the Q negative.
                    return (Math.Sqrt(nominator) / (denominator));
            }
            // The fallback for any untabled combination.
            return 1;
        }

        /// <summary>
        /// returns the frequency of the k-th filter
        /// </summary>
        /// <param name="_k"></param>
        /// <param name="_n"></param>
        /// <param name="characteristic"></param>
        /// <returns></returns>
        #region refreshing

        protected int crossOverFrequency(int _k, int _n, CharacteristicEnum characteristic, double _f)
        {
            // Every section frequency is f_c rounded to an int; k, n and the characteristic are
            // ignored.
            return Convert.ToInt32(_f);
        }

        /// <summary>
        /// refreshes Biquad of Crossover by calling refreshBiquad of the Filters
        /// </summary>
        public override void refreshBiquad()
        {
            // A crossover with no sections, or a null biquad, refreshes nothing, but the
            // notifications are still raised.
            if (this.biquad != null && this.filters.Count != 0)
            {
                foreach (Filter filter in this.filters)
                {
                    filter.refreshBiquad();
                }
            }
            OnPropertyChanged("Biquad");
            OnPropertyChanged("BiquadToString");
        }
        #endregion
        #endregion

        /// <summary>
        /// Empty function, no message should be generated
        /// </summary>
        public override void generateMessage()
        {

        }

        /// <summary>
        /// returns true, if Filter is activated
        /// </summary>
        public override bool Activated
        {
            get
            {
                return this.activated;
            }
            set
            {
                this.activated = value;
                // Activation is pushed to every section so that they follow the container.
                foreach(Filter filter in filters)
                {
                    filter.Activated = value;
                }
                OnPropertyChanged("Activated");
            }
        }

        /// <summary>
        /// saves the Crossover to file in xml format
        /// </summary>
        /// <param name="writer"></param>
        public override void saveToFile(XmlWriter writer)
        {
            writer.WriteStartElement("Filter");
            writer.WriteAttributeString("Type", Type);
            writer.WriteElementString("Activated", Activated.ToString().ToLower());
            writer.WriteElementString("Frequency", Frequency.ToString());
            // Q is written only for the 12 dB/octave slope, because steeper slopes derive it from
            // the table. It uses a fixed en-GB culture so the decimal point is always '.'.
            if(slope == SlopeEnum._12dbPerOctave)
                writer.WriteElementString("QualityFactor", QualityFactor.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("Slope", slope.ToString());
            writer.WriteElementString("Characteristic", characteristic.ToString());
            // Booleans are lowercased to match XML boolean syntax.
            writer.WriteElementString("Protected", IsProtected.ToString().ToLower());
            writer.WriteEndElement();
        }
    }
}
