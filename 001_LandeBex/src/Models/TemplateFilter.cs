using System;
using System.ComponentModel;
using System.Xml;
using LandeBex.Enums;

namespace LandeBex.Models
{
    /// <summary>
    /// Pairs two filters of the same subtype that share frequency, activation, slope and
    /// characteristic but keep separate gain and quality factor, giving the lower and upper bound
    /// curve of a template.
    /// </summary>
    public class TemplateFilter : INotifyPropertyChanged
    {
        private int frequency = 1000;

        private Filter minFilter;
        private Filter maxFilter;
        private double minQualityFactor = 0.5;
        private double maxQualityFactor = 0.5;
        private bool isLinked = true;
        private Filter.KindEnum kind;
        private double minGain;
        private double maxGain;
        private bool activated = true;
        protected bool showQualityFactor = true;
        private bool showGain = true;
        private bool showCharacteristic = false;
        private bool showSlope = false;
        protected CharacteristicEnum characteristic;
        private SlopeEnum slope = SlopeEnum._12dbPerOctave;

        public int Frequency
        {
            get { return frequency; }
            set { 
                frequency = value;
                // minFilter and maxFilter are always created in the constructor, so every setter
                // here may write through to both without a null check.
                minFilter.Frequency = frequency;
                maxFilter.Frequency = frequency;
                OnPropertyChanged("Frequency");
            }
        }

        public Filter.KindEnum Kind
        {
            get { return kind; }
        }

        public double MinQualityFactor
        {
            get { return minQualityFactor; }
            set { 
                minQualityFactor = value;
                minFilter.QualityFactor = minQualityFactor;
                // When linked, both bounds keep one quality factor; the other bound's change is
                // raised first so bindings see both values updated.
                if (isLinked)
                {
                    maxQualityFactor = minQualityFactor;
                    maxFilter.QualityFactor = maxQualityFactor;
                    OnPropertyChanged("MaxQualityFactor");
                }
                OnPropertyChanged("MinQualityFactor");
            }
        }

        public double MaxQualityFactor
        {
            get { return maxQualityFactor; }
            set {
                maxQualityFactor = value;
                maxFilter.QualityFactor = maxQualityFactor;
                if (isLinked)
                {
                    minQualityFactor = maxQualityFactor;
                    minFilter.QualityFactor = minQualityFactor;
                    OnPropertyChanged("MinQualityFactor");
                }
                OnPropertyChanged("MaxQualityFactor");
            }
        }

        public bool IsLinked
        {
            get { return isLinked; }
            set
            {
                isLinked = value;
                // Linking copies the lower quality factor onto the upper bound via the
                // MaxQualityFactor setter, which in turn writes the same value back to the lower
                // bound.
                if (isLinked)
                {
                    MaxQualityFactor = minQualityFactor;
                }
                OnPropertyChanged("IsLinked");
            }
        }

        public double MinGain
        {
            get { return minGain; }
            set
            {
                minGain = value;
                minFilter.Gain = minGain;
                OnPropertyChanged("MinGain");
            }
        }

        public double MaxGain
        {
            get { return maxGain; }
            set
            {
                maxGain = value;
                maxFilter.Gain = maxGain;
                OnPropertyChanged("MaxGain");
            }
        }

        public bool Activated
        {
            get { return activated; }
            set
            {
                activated = value;
                minFilter.Activated = activated;
                maxFilter.Activated = activated;
                OnPropertyChanged("Activated");
            }
        }

        public string Type
        {
            // Both filters share one subtype, so the lower bound's type and quality factor range
            // stand for the whole template.
            get { return minFilter.Type; }
        }

        public bool ShowQualityFactor
        {
            get { return showQualityFactor; }
            set
            {
                showQualityFactor = value;
                OnPropertyChanged("ShowQualityFactor");
            }
        }

        public bool ShowGain {
            get { return showGain; }
            set
            {
                showGain = value;
                OnPropertyChanged("ShowGain");
            }
        }

        public bool ShowCharacteristic
        {
            get { return showCharacteristic; }
            set
            {
                showCharacteristic = value;
                OnPropertyChanged("ShowCharacteristic");
            }
        }

        public bool ShowSlope
        {
            get { return showSlope; }
            set
            {
                showSlope = value;
                OnPropertyChanged("ShowCrossoverCharacteristic");
            }
        }

        public double QualityFactorMin
        {
            get { return minFilter.QualityFactorMin; }
        }

        public double QualityFactorMax
        {
            get { return minFilter.QualityFactorMax; }
        }

        public CharacteristicEnum Characteristic
        {
            get { return characteristic; }
            set
            {
                characteristic = value;
                (minFilter as Crossover).Characteristic = characteristic;
                (maxFilter as Crossover).Characteristic = characteristic;
                OnPropertyChanged("Characteristic");
            }
        }

        public SlopeEnum Slope
        {
            get { return slope; }
            set
            {
                slope = value;

                // The order passed is twice the slope step: 12 dB/octave gives 2, 24 gives 4, 36
                // gives 6, 48 gives 8.
                if (minFilter is CrossoverLowpass)
                {
                    switch (slope)
                    {
                        case SlopeEnum._12dbPerOctave: (minFilter as CrossoverLowpass).changeCrossoverLowpass(2, characteristic);
                            (maxFilter as CrossoverLowpass).changeCrossoverLowpass(2, characteristic);
                            // At 12 dB/octave the quality factor is reset to 0.707; with linking
                            // on this also sets the lower bound.
                            MaxQualityFactor = 0.707;
                            break;
                        case SlopeEnum._24dbPerOctave: (minFilter as CrossoverLowpass).changeCrossoverLowpass(4, characteristic);
                            (maxFilter as CrossoverLowpass).changeCrossoverLowpass(4, characteristic);
                            break;
                        case SlopeEnum._36dbPerOctave: (minFilter as CrossoverLowpass).changeCrossoverLowpass(6, characteristic);
                            (maxFilter as CrossoverLowpass).changeCrossoverLowpass(6, characteristic);
                            break;
                        case SlopeEnum._48dbPerOctave: (minFilter as CrossoverLowpass).changeCrossoverLowpass(8, characteristic);
                            (maxFilter as CrossoverLowpass).changeCrossoverLowpass(8, characteristic);
                            break;
                    }
                }
                else
                    if (minFilter is CrossoverHighpass)
                    {
                        switch (slope)
                        {
                            case SlopeEnum._12dbPerOctave: (minFilter as CrossoverHighpass).changeCrossoverHighpass(2, characteristic);
                                (maxFilter as CrossoverHighpass).changeCrossoverHighpass(2, characteristic);
                                MaxQualityFactor = 0.707;
                                break;
                            case SlopeEnum._24dbPerOctave: (minFilter as CrossoverHighpass).changeCrossoverHighpass(4, characteristic);
                                (maxFilter as CrossoverHighpass).changeCrossoverHighpass(4, characteristic);
                                break;
                            case SlopeEnum._36dbPerOctave: (minFilter as CrossoverHighpass).changeCrossoverHighpass(6, characteristic);
                                (maxFilter as CrossoverHighpass).changeCrossoverHighpass(6, characteristic);
                                break;
                            case SlopeEnum._48dbPerOctave: (minFilter as CrossoverHighpass).changeCrossoverHighpass(8, characteristic);
                                (maxFilter as CrossoverHighpass).changeCrossoverHighpass(8, characteristic);
                                break;
                        }
                    }

                // A slope change can alter which controls the filter exposes, so visibility is
                // re-read from the lower bound.
                ShowQualityFactor = minFilter.ShowQualityFactor;
                ShowCharacteristic = minFilter.ShowCharacteristic;
                OnPropertyChanged("Slope");
            }
        }

        public TemplateFilter(Filter.KindEnum kind, TemplateFilterEnum type, IFilterParent parent)
        {
            this.kind = kind;
            Crossover crossover;
            // Any type not listed falls through to a notch filter.
            switch (type)
            {
                case TemplateFilterEnum.Lowpass:
                    minFilter = new CrossoverLowpass(kind, parent);
                    maxFilter = new CrossoverLowpass(kind, parent);
                    crossover = minFilter as Crossover;
                    // For crossovers the template starts from the filter's own characteristic and
                    // slope rather than the field defaults.
                    characteristic = crossover.Characteristic;
                    slope = crossover.Slope;
                    break;
                case TemplateFilterEnum.Highpass:
                    minFilter = new CrossoverHighpass(kind, parent);
                    maxFilter = new CrossoverHighpass(kind, parent);
                    crossover = minFilter as Crossover;
                    characteristic = crossover.Characteristic;
                    slope = crossover.Slope;
                    break;
                case TemplateFilterEnum.LowShelf:
                    minFilter = new LowShelf(kind, parent);
                    maxFilter = new LowShelf(kind, parent);
                    break;
                case TemplateFilterEnum.HighShelf:
                    minFilter = new HighShelf(kind, parent);
                    maxFilter = new HighShelf(kind, parent);
                    break;
                case TemplateFilterEnum.Peak:
                    minFilter = new PeakFilter(kind, parent);
                    maxFilter = new PeakFilter(kind, parent);
                    break;
                case TemplateFilterEnum.Allpass:
                    minFilter = new Allpass(kind, parent);
                    maxFilter = new Allpass(kind, parent);
                    break;
                case TemplateFilterEnum.BrickLowpass:
                    minFilter = new BrickLowpass(kind, parent);
                    maxFilter = new BrickLowpass(kind, parent);
                    break;
                case TemplateFilterEnum.BrickHighpass:
                    minFilter = new BrickHighpass(kind, parent);
                    maxFilter = new BrickHighpass(kind, parent);
                    break;
                default:
                    minFilter = new NotchFilter(kind, parent);
                    maxFilter = new NotchFilter(kind, parent);
                    break;
            }
            // Visibility is copied from the filter subtype; both bounds share it, so the lower one
            // is read.
            showCharacteristic = minFilter.ShowCharacteristic;
            showGain = minFilter.ShowGain;
            showQualityFactor = minFilter.ShowQualityFactor;
            showSlope = minFilter.ShowSlope;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public double minTransferFuncMagnitude(double p)
        {
            return minFilter.transferFuncMagnitude(p);
        }

        public double maxTransferFuncMagnitude(double p)
        {
            return maxFilter.transferFuncMagnitude(p);
        }

        public void saveToFile(XmlWriter writer)
        {
            writer.WriteStartElement("Filter");
            writer.WriteAttributeString("Type", this.Type);
            writer.WriteElementString("Frequency", Frequency.ToString());
            // Quality factor and gain bounds are written only for types that expose them;
            // crossovers store slope and characteristic instead, brick filters only the frequency.
            if ((!(minFilter is Crossover) 
                && !(minFilter is BrickHighpass) 
                && !(minFilter is BrickLowpass))) // change when new filters introduced
            {
                // A fixed culture keeps the decimal point as "." so files read the same whatever
                // the user's locale; Frequency is an integer and needs none.
                writer.WriteElementString("MinQualityFactor", MinQualityFactor.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
                writer.WriteElementString("MinGain", MinGain.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
                writer.WriteElementString("MaxQualityFactor", MaxQualityFactor.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
                writer.WriteElementString("MaxGain", MaxGain.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
            }
            if (minFilter is Crossover)
            {
                writer.WriteElementString("Slope", Slope.ToString());
                writer.WriteElementString("Characteristic", Characteristic.ToString());
            }
            writer.WriteEndElement();
        }
    }
}
