using System;
using System.Windows;

namespace LandeBex.Models
{
    [Serializable()]
    public class CrossoverHighpass : Crossover
    {
        /// <summary>
        /// The "(XO)" suffix tells this crossover apart from a plain highpass filter in the type
        /// list.
        /// </summary>
        public const string type = "Highpass (XO)";

        public void changeCrossoverHighpass(int n, Enums.CharacteristicEnum characteristic)// filter order
        {
            // check if enough available IIR filters
            if (kind == KindEnum.IIRFilter)
            {
                // Only the extra biquads need free hardware filters. Going from order 2 to 8 asks
                // for (8-2)/2 = 3. Lowering the order gives zero or less, so it never refuses.
                int requestedIIR = (n - order) / 2;
                if (requestedIIR > parent.numberOfUnusedIIRFilters())
                {
                    // This throws before any state changes, so a refused slope leaves the order
                    // and the stages as they were.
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
                    // These stages are dropped below, so their IIR slots go back to the parent's
                    // pool before the new stages claim slots.
                    f.Activated = false;
                    parent.freeIIRNumber(f);
                }
            }

            // The filter collection can be bound to the UI, so it is cleared on the dispatcher
            // thread.
            Application.Current.Dispatcher.Invoke(delegate { // for multithreading
                filters.Clear();
            });

            // A single biquad keeps the user's own quality factor. Higher orders take one Q per
            // stage from the characteristic.
            if (n == 2)
            {
                ShowQualityFactor = true;
                ShowCharacteristic = false;
                filters.Add(new Highpass(kind, f_c, q, activated, parent));
            }
            else
            {
                ShowQualityFactor = false;
                ShowCharacteristic = true;
                // Each biquad adds two orders, so order 8 gives four stages with i from 1 to 4.
                for (int i = 1; i <= n / 2; i++)
                {
                    filters.Add(new Highpass(kind, f_c, crossOverQualityFactor(i,n, characteristic), activated, parent));
                }
            }
            refreshBiquad();
        }


        // Constructor
        public CrossoverHighpass(KindEnum kind, IFilterParent parent) : base(kind, 1000, 0.707, true, parent, Enums.CharacteristicEnum.Butterworth, 2)
        {
            showQualityFactor = true;

            filters.Add(new Highpass(kind, parent));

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
                        // Each 12 dB/octave step adds one biquad, or two orders.
                        case Enums.SlopeEnum._12dbPerOctave: changeCrossoverHighpass(2, characteristic); break;
                        case Enums.SlopeEnum._24dbPerOctave: changeCrossoverHighpass(4, characteristic); break;
                        case Enums.SlopeEnum._36dbPerOctave: changeCrossoverHighpass(6, characteristic); break;
                        case Enums.SlopeEnum._48dbPerOctave: changeCrossoverHighpass(8, characteristic); break;
                    }

                    // This runs only when the change succeeds, so a refusal keeps the old slope.
                    this.slope = value;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Stop);
                }

                // This is raised even after a refusal, so a bound control snaps back to the stored
                // slope.
                OnPropertyChanged("Slope");
            }
        }

        // Not supported
        public override void verticalChange(double deltaY) { }

        public override void refreshAnnotation()
        {
            this.Frequency = Convert.ToInt32(annotation.X);
            // This converts magnitude to dB. A magnitude of 0.5 gives about -6 dB, and 1 gives 0
            // dB.
            annotation.Y = 20 * Math.Log10(transferFuncMagnitude(this.Frequency));
        }
    }
}
