using System;
using System.Windows;

namespace LandeBex.Models
{
    [Serializable()]
    public class CrossoverLowpass : Crossover
    {
        /// <summary>
        /// The "(XO)" suffix sets this crossover apart from a plain lowpass filter in the type
        /// list.
        /// </summary>
        public const string type = "Lowpass (XO)";

        // changeCrossoverLowpass: cascading single filter
        public void changeCrossoverLowpass(int n, Enums.CharacteristicEnum characteristic)// filter order
        {
            // check if enough available IIR filters
            if (kind == KindEnum.IIRFilter)
            {
                // Only the added stages need free IIR slots, two orders per biquad. Going from 4
                // to 6 needs one. A lower order never refuses.
                int requestedIIR = (n - order) / 2;
                if (requestedIIR > parent.numberOfUnusedIIRFilters())
                {
                    // Nothing has changed yet, so a refusal leaves the current stages untouched.
                    throw new Exception(Properties.Resources.AllFiltersUsed);
                }
            }

            this.characteristic = characteristic;
            this.order = n;

            // reinitialize IIR filters in parent
            if (kind == KindEnum.IIRFilter)
            {
                foreach (Filter f in filters)
                {
                    // The old stages are dropped next, so their slots must go back to the parent
                    // first. Otherwise the pool would stay short.
                    f.Activated = false;
                    parent.freeIIRNumber(f);
                }
            }

            // The collection may be bound to WPF views, so it is changed on the UI thread.
            Application.Current.Dispatcher.Invoke(delegate { // for multithreading
                filters.Clear();
            });

            // Order 2 is a single biquad with the user-set Q. Above that, the characteristic sets
            // each stage's Q and the Q control is hidden.
            if (n == 2)
            {
                ShowQualityFactor = true;
                ShowCharacteristic = false;
                filters.Add(new Lowpass(kind, f_c, q, activated, parent));
            }
            else
            {
                ShowQualityFactor = false;
                ShowCharacteristic = true;
                for (int i = 1; i <= n / 2; i++)
                {
                    filters.Add(new Lowpass(kind, f_c, crossOverQualityFactor(i,n, characteristic), activated, parent));
                }
            }            
            refreshBiquad();
        }


        // Constructor
        public CrossoverLowpass(KindEnum kind, IFilterParent parent) : base(kind, 1000, 0.707, true, parent, Enums.CharacteristicEnum.Butterworth, 2)
        {
            showQualityFactor = true;

            filters.Add(new Lowpass(kind, parent));

            refreshBiquad();
        }

        public override string Type { get { return type; } }

        public override Enums.SlopeEnum Slope {
            get { return slope; }
            set {
                try
                {
                    switch (value)
                    {
                        case Enums.SlopeEnum._12dbPerOctave: changeCrossoverLowpass(2, characteristic); break;
                        case Enums.SlopeEnum._24dbPerOctave: changeCrossoverLowpass(4, characteristic); break;
                        case Enums.SlopeEnum._36dbPerOctave: changeCrossoverLowpass(6, characteristic); break;
                        case Enums.SlopeEnum._48dbPerOctave: changeCrossoverLowpass(8, characteristic); break;
                    }

                    // This is reached only when no exception was thrown, so a refused change keeps
                    // the old slope.
                    this.slope = value;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Stop);
                }

                // This is always raised, so the UI reverts to the stored slope after a refusal.
                OnPropertyChanged("Slope");
            }
        }

        // Not supported
        public override void verticalChange(double deltaY) { }

        public override void refreshAnnotation()
        {
            this.Frequency = Convert.ToInt32(annotation.X);
            // The plot marker sits on the response curve in dB, 20·log10 of the magnitude. A
            // magnitude of 0.707 gives about -3 dB.
            annotation.Y = 20 * Math.Log10(transferFuncMagnitude(this.Frequency));
        }
    }
}
