using System;
using System.ComponentModel;
using System.Globalization;
using System.Numerics;
using System.Xml;
using LandeBex.Misc;

namespace LandeBex.Models
{
    /// <summary>
    /// Abstrakte Basisklasse für alle Filtertypen
    /// </summary>
    [Serializable()]
    public abstract class Filter : INotifyPropertyChanged
    {
        /// <summary>
        /// Filter kinds; only IIR filters take a device biquad slot number and send coefficient
        /// messages, and FIR filters report a phase of 0.
        /// </summary>
        public enum KindEnum
        {
            IIRFilter = 0,
            FIRFilter = 1,
        }

        /// <summary>
        /// Shared clamp limits for horizontalChange, matching the 20 Hz to 20 kHz range that the
        /// Frequency setter enforces.
        /// </summary>
        protected static int f_c_max = 20000;
        protected static int f_c_min = 20;

        protected KindEnum kind;
        protected IFilterParent parent;
        protected int number;
        protected double q;
        protected double g;
        protected bool activated;
        protected int f_c;
        protected bool showCharacteristic;
        protected bool showSlope;
        protected Biquad biquad;
        [NonSerialized]
        protected SelectablePointAnnotation annotation;
        private bool isProtected;
        protected bool refreshingAnnotation;

        /// <summary>
        /// Default limits for mouse dragging of Q; verticalChange clamps to these, while the
        /// QualityFactor setter accepts 0.5 to 30.
        /// </summary>
        protected double q_min = 0.5;
        protected double q_max = 2;
        protected bool showQualityFactor = true;
        protected bool showGain = true;

        /// <summary>
        /// The parent must already answer getIIRFilterNumber, getSamplingRate and getChannel here,
        /// because the biquad is computed and a message is sent before the subclass constructor
        /// body runs.
        /// </summary>
        public Filter(KindEnum kind, int f_c, double q, double g, bool activated, IFilterParent parent)
        {
            this.kind = kind;
            this.f_c = f_c;
            this.q = q;
            this.g = g;
            this.activated = activated;
            this.parent = parent;
            if (kind == KindEnum.IIRFilter)
            {
                // FIR filters keep number at 0, which is harmless because generateMessage only
                // sends for IIR filters.
                number = parent.getIIRFilterNumber();
            }
            biquad = new Biquad();
            // Subclass refreshBiquad runs before the subclass constructor body, so it must rely
            // only on fields the base has already set.
            refreshBiquad();
            generateMessage();
        }

        public abstract double transferFuncMagnitude(double f);

        public abstract double transferFuncPhase(double f);

        /// <summary>
        /// Filtertyp als Stringwert
        /// </summary>
        public abstract String Type
        {
            get;
        }

        public abstract void verticalChange(double deltaY);

        public abstract void refreshBiquad();

        public abstract void refreshAnnotation();

        /// <summary>
        /// Abtastrate
        /// </summary>
        public int F_s
        {
            // Read from the parent on every access, so a change of sampling rate only reaches the
            // coefficients at the next refreshBiquad.
            get { return parent.getSamplingRate(); }
        }

        public KindEnum Kind
        {
            get { return kind; }
        }

        public IFilterParent Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                OnPropertyChanged("Parent");
            }
        }

        public int Number
        {
            get { return number; }
        }

        public double QualityFactorMin
        {
            get { return q_min; }
            set
            {
                q_min = value;
                OnPropertyChanged("QualityFactorMin");
            }
        }

        public double QualityFactorMax
        {
            get { return q_max; }
            set
            {
                q_max = value;
                OnPropertyChanged("QualityFactorMax");
            }
        }

        public virtual double QualityFactor
        {
            get { return q; }
            set
            {
                // Out-of-range values throw and leave q, the biquad and the device unchanged.
                if (value < 0.5)
                {
                    throw new ArgumentException("Wert darf nicht kleiner als 0,5 sein.");
                }
                if (value > 30)
                {
                    throw new ArgumentException("Wert darf nicht größer als 30 sein.");
                }
                q = value;
                refreshBiquad();
                generateMessage();
                OnPropertyChanged("QualityFactor");
            }
        }

        public double Gain
        {
            get { return g; }
            set
            {
                // Gain is in dB; refreshBiquad converts it with 10^(g/40), so +12 dB gives a
                // factor of about 1.995.
                if (value > 12)
                {
                    throw new ArgumentException("Wert darf nicht größer als +12 dB sein.");
                }
                if (value < -12)
                {
                    throw new ArgumentException("Wert darf nicht kleiner als -12 dB sein.");
                }
                g = value;
                refreshBiquad();
                generateMessage();
                OnPropertyChanged("Gain");
            }
        }

        /// <summary>
        /// Toggling only changes what is sent: the biquad is kept, and a disabled filter sends
        /// pass-through coefficients.
        /// </summary>
        public virtual bool Activated
        {
            get { return activated; }
            set
            {
                activated = value;
                generateMessage();
                OnPropertyChanged("Activated");
            }
        }

        public virtual int Frequency
        {
            get { return f_c; }
            set
            {
                if (value < 20)
                {
                    throw new ArgumentException("Frequenz darf nicht kleiner als 20 Hz sein.");
                }
                if (value > 20000)
                {
                    throw new ArgumentException("Frequenz darf nicht gröeßr als 20 kHz sein.");
                }
                f_c = value;
                refreshBiquad();
                generateMessage();
                OnPropertyChanged("Frequency");
            }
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

        public bool ShowGain
        {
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
                // The notification name differs from the property name, so a binding to ShowSlope
                // is not updated by this event.
                OnPropertyChanged("ShowCrossoverCharacteristic");
            }
        }

        public Biquad Biquad
        {
            get { return biquad; }
            set
            {
                biquad = value;
                OnPropertyChanged("Biquad");
                OnPropertyChanged("BiquadToString");
            }
        }

        public virtual String BiquadToString
        {
            get { return biquad.ToString(); }
            // The value is ignored; the setter only raises the notification so bindings read the
            // getter again.
            set { OnPropertyChanged("BiquadToString"); }
        }

        public SelectablePointAnnotation Annotation
        {
            get { return annotation; }
            set { annotation = value; }
        }

        public bool IsProtected
        {
            get { return isProtected; }
            set
            {
                isProtected = value;
                OnPropertyChanged("IsProtected");
            }
        }

        /// <summary>
        /// Normierte Koeffizienten als Textzeile für den Export
        /// </summary>
        public String BiquadExport()
        {
            String line = "";
            line = line + (-Biquad.A_2 / Biquad.A_0).ToString("N16", CultureInfo.InvariantCulture) + ", "
                        + (-Biquad.A_1 / Biquad.A_0).ToString("N16", CultureInfo.InvariantCulture) + ", "
                        + (Biquad.B_2 / Biquad.A_0).ToString("N16", CultureInfo.InvariantCulture) + ", "
                        + (Biquad.B_1 / Biquad.A_0).ToString("N16", CultureInfo.InvariantCulture) + ", "
                        + (Biquad.B_0 / Biquad.A_0).ToString("N16", CultureInfo.InvariantCulture) + "\r\n";
            return line;
        }

        /// <summary>
        /// Komplexer Wert der Übertragungsfunktion
        /// </summary>
        public Complex transferFuncValue(double f)
        {
            return Complex.FromPolarCoordinates(transferFuncMagnitude(f), transferFuncPhase(f));
        }

        /// <summary>
        /// Bei horizontaler Bewegung wird die Frequenz des Filters verändert
        /// </summary>
        /// <param name="deltaX">Schritt bei Mausbewegung</param>
        public void horizontalChange(double deltaX)
        {
            // Moves the frequency along an exponential curve, so one drag step makes a larger
            // change in Hz at higher f_c. For example, with f_c = 1000 and deltaX = 1 the step is
            // 19.8623 × (10^0.15766 − 10^0.15015), which is about 0.5 Hz after rounding.
            int step = Convert.ToInt32(19.8623 * (Math.Pow(10, 0.00015015 * Convert.ToDouble(f_c + 50 * deltaX))
                                                - Math.Pow(10, 0.00015015 * Convert.ToDouble(f_c))));
            // Writes the field directly, with no refreshBiquad, generateMessage or notification,
            // so the caller must refresh after dragging.
            f_c += step;
            if (f_c > f_c_max)
            {
                f_c = f_c_max;
            }
            else if (f_c < f_c_min)
            {
                f_c = f_c_min;
            }
        }

        public void resetQualityFactor()
        {
            // Like resetGain, this writes the field only, so the biquad and the device keep their
            // old values until the next refresh.
            q = 0.7071;
        }

        public void resetGain()
        {
            g = 0;
        }

        /// <summary>
        /// Sendet die aktuellen Koeffizienten an das Gerät
        /// </summary>
        public virtual void generateMessage()
        {
            if (kind == KindEnum.IIRFilter)
            {
                Channel channel = parent.getChannel();
                if (channel == null)
                {
                    return;
                }
                Message.MessageType messageType;
                if (channel is Input)
                {
                    messageType = Message.MessageType.refreshBiquadOfInput;
                }
                else
                {
                    messageType = Message.MessageType.refreshBiquadOfOutput;
                }
                Message message;
                if (activated)
                {
                    // Normalised coefficients b0, b1, b2, -a1, -a2 divided by a0, with the
                    // feedback terms already negated for the device.
                    message = new Message(messageType, new object[] { channel.Number, number },
                        new object[] { biquad.B_0 / biquad.A_0, biquad.B_1 / biquad.A_0, biquad.B_2 / biquad.A_0,
                                       -biquad.A_1 / biquad.A_0, -biquad.A_2 / biquad.A_0 });
                }
                else
                {
                    // Identity biquad (b0 = 1, everything else 0), so a disabled filter passes the
                    // signal unchanged while keeping its slot.
                    message = new Message(messageType, new object[] { channel.Number, number },
                        new object[] { 1.0, 0.0, 0.0, 0.0, 0.0 });
                }
                parent.sendMessage(message);
            }
        }

        public virtual void restoreActivatedProperty(bool state)
        {
            activated = state;
        }

        public void updateAnnotation()
        {
            // Skipped while refreshAnnotation is in progress, to avoid feeding the annotation
            // position back into itself.
            if (!refreshingAnnotation && annotation != null)
            {
                annotation.X = f_c;
                // Plot Y is in dB of the analogue magnitude at f_c. For example, a highpass with Q
                // 0.707 gives 20·log10(0.707), about −3 dB.
                annotation.Y = 20 * Math.Log10(transferFuncMagnitude(f_c));
            }
        }

        public virtual void saveToFile(XmlWriter writer)
        {
            writer.WriteStartElement("Filter");
            writer.WriteAttributeString("Type", Type);
            writer.WriteElementString("Activated", Activated.ToString().ToLower());
            writer.WriteElementString("Frequency", Frequency.ToString());
            // A fixed culture keeps '.' as the decimal separator whatever the machine's locale is.
            writer.WriteElementString("QualityFactor", QualityFactor.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("Gain", Gain.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("Protected", IsProtected.ToString().ToLower());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Subscribers, mostly UI, are not serialised with the filter.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
