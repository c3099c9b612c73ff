using LandeBex.Properties;
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace LandeBex.Models
{
    /// <summary>
    /// Input channel with a primary and a secondary source; the primary counts as active while its
    /// peak level is at or above the fallback threshold.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Filter))]
    public class Input : Channel, IWriteableToDocument
    {
        private double peakLevelPrimary, peakLevelSecondary;
        private double rmsLevelPrimary, rmsLevelSecondary;

        private double maxPeakLevelPrimary, maxPeakLevelSecondary;

        private bool isPrimaryActive;

        /// <summary>
        /// Default matches the lowest allowed threshold and the value Reset restores.
        /// </summary>
        private double fallbackThreshold = -80.0;

        public double FallbackThreshold
        {
            get { return fallbackThreshold; }
            // Accepted range is -80 to 0 dB inclusive; out-of-range values throw and leave the
            // stored threshold unchanged.
            set
            {
                if (value < -80.0)
                {
                    throw new ArgumentException(string.Format(Resources.MinExceptionString, -80.0) + " dB.");
                }
                else if (value > 0)
                {
                    throw new ArgumentException(string.Format(Resources.MaxExceptionString, 0) + " dB.");
                }
                else
                {
                    fallbackThreshold = value;
                    OnPropertyChanged("FallbackThreshold");

                    // send Message
                    Message message = new Message(Message.MessageType.changeFallbackThresholdOfInput, new object[] { number }, new object[] { Math.Pow(10, fallbackThreshold / 20.0) });
                    // The device gets the threshold as a linear amplitude, 10^(dB/20): -20 dB is
                    // sent as 0.1 and 0 dB as 1.0.
                    this.Parent.sendMessage(message);
                }
            }
        }
        public double PeakLevelPrimary
        {
            get
            {
                return peakLevelPrimary;
            }
            set
            {
                // Every new primary peak reading recomputes IsPrimaryActive against the current
                // fallback threshold, so the flag only changes on a level update.
                peakLevelPrimary = value;
                IsPrimaryActive = PeakLevelPrimary >= FallbackThreshold;
                OnPropertyChanged("PeakLevelPrimary");
            }
        }
        public double PeakLevelSecondary
        {
            get
            {
                return peakLevelSecondary;
            }
            set
            {
                peakLevelSecondary = value;
                OnPropertyChanged("PeakLevelSecondary");
            }
        }
        public double RMSLevelPrimary
        {
            get
            {
                return rmsLevelPrimary;
            }
            set
            {
                rmsLevelPrimary = value;
                OnPropertyChanged("RMSLevelPrimary");
            }
        }
        public double RMSLevelSecondary
        {
            get
            {
                return rmsLevelSecondary;
            }
            set
            {
                rmsLevelSecondary = value;
                OnPropertyChanged("RMSLevelSecondary");
            }
        }
        public double MaxPeakLevelPrimary
        {
            get
            {
                return maxPeakLevelPrimary;
            }
            set
            {
                maxPeakLevelPrimary = value;
            }
        }
        public double MaxPeakLevelSecondary
        {
            get
            {
                return maxPeakLevelSecondary;
            }
            set
            {
                maxPeakLevelSecondary = value;
            }
        }
        public bool IsPrimaryActive
        {
            get
            {
                return isPrimaryActive;
            }
            set
            {
                isPrimaryActive = value;
                OnPropertyChanged("IsPrimaryActive");
            }
        }

        /// <summary>
        /// The primary clip level depends on whether the datasheet reports Dante; the secondary
        /// always uses the plain input clip level.
        /// </summary>
        public Input(int number, IChannelParent parent) : base(number, parent)
        {
            if(Parent.getDatasheet().Dante)
            {
                MaxPeakLevelPrimary = Parent.getDatasheet().InputClipLevelDante;
            }
            else
            {
                MaxPeakLevelPrimary = Parent.getDatasheet().InputClipLevel;
            }
            MaxPeakLevelSecondary = parent.getDatasheet().InputClipLevel;
        }

        /// <summary>
        /// Any equalizer property change marks the parent as modified.
        /// </summary>
        protected override void equalizer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.Parent.RefreshModificationDate();
        }

        /// <summary>
        /// The base channel is loaded first, then the fallback threshold, which goes through the
        /// checked setter and sends its own device message.
        /// </summary>
        public void Load(Input input, bool disableLEDs, bool sendMessages)
        {
            base.Load(input, disableLEDs, sendMessages);

            this.FallbackThreshold = input.fallbackThreshold;
        }

        public override void Reset(bool sendMessages)
        {
            // Set before the base reset so the threshold message is sent regardless of what the
            // base reset does with sendMessages.
            this.FallbackThreshold = -80;

            base.Reset(sendMessages);
        }

        /// <summary>
        /// Hides rather than overrides the base WriteToDocument, so a call through a Channel
        /// reference does not reach this version.
        /// </summary>
        public new void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("Input");

            writer.WriteElementString("Name", name);

            Equalizer.WriteToDocument(writer);

            // Threshold, delay, phase and level are written only for a BeamDevice; on other
            // devices a loaded preset leaves those at their defaults.
            if (Parent.getDevice() is BeamDevice)
            {
                // en-GB formatting keeps the decimal point a '.', so the file reads back
                // independently of the machine's culture.
                writer.WriteElementString("FallbackThreshold", FallbackThreshold.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
                writer.WriteElementString("Delay", Delay.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
                writer.WriteElementString("PhaseReversed", PhaseReversed.ToString().ToLower());
                writer.WriteElementString("Level", Level.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            }

            writer.WriteElementString("MuteActivated", MuteActivated.ToString().ToLower());

            writer.WriteEndElement(); // Input
        }

        /// <summary>
        /// Expects the reader on or just before an Input element; reads children until the closing
        /// tag or an Inputs element and consumes that end element.
        /// </summary>
        public static Input readFromDocument(int number, IChannelParent parent, XmlReader reader)
        {
            Input input = new Input(number, parent);

            reader.MoveToContent();

            // Stopping at "Inputs" guards against running past the last Input into the parent
            // collection's tag.
            while (!(reader.Name == "Inputs" || reader.NodeType == XmlNodeType.EndElement))
            {

                switch (reader.Name)
                {
                    case "Input":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        break;
                    case "Name":
                        input.Name = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    case "FallbackThreshold":
                        // A value outside -80..0 in the file throws here through the setter's
                        // range check.
                        input.FallbackThreshold = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "Equalizer":
                        input.Equalizer = Equalizer.readFromDocument(input, reader);
                        reader.MoveToContent();
                        break;
                    case "Delay":
                        input.Delay = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "PhaseReversed":
                        input.PhaseReversed = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    case "Level":
                        input.Level = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "MuteActivated":
                        input.MuteActivated = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    default:
                        // Unknown elements abort the whole load instead of being skipped.
                        throw new Exception("Cannot parse:" + reader.Name);
                }

                reader.MoveToContent();
            }

            reader.ReadEndElement();

            return input;
        }
    }
}
