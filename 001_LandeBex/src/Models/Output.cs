/*
 * Models one output channel on top of Channel. It adds an image path, a path, measured voltage,
 * current and impedance values, and a two-ohm mode flag. Property setters raise change
 * notifications, and TwoOhmMode also stamps the parent's modification date and sends the new state
 * to the device. Default names and maximum current come from the parent's datasheet, indexed by
 * the one-based channel number. The class writes and reads its settings as an Output XML element
 * and can also produce a short quoted text block for export.
 */
using LandeBex.Misc;
using LandeBex.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace LandeBex.Models
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(Filter))]
    public class Output : Channel, IWriteableToDocument
    {
        private string imagePath;
        public string ImagePath
        {
            get { return this.imagePath; }
            set { this.imagePath = value; this.OnPropertyChanged("ImagePath"); }
        }

        private string path;
        public string Path
        {
            get { return path; }
            set { path = value; this.OnPropertyChanged("Path"); }
        }

        private double peakVoltageLevel;
        public double PeakVoltageLevel
        {
            get { return peakVoltageLevel; }
            set { peakVoltageLevel = value; OnPropertyChanged("PeakVoltageLevel"); }
        }

        private double rmsVoltageLevel;
        public double RMSVoltageLevel
        {
            get { return rmsVoltageLevel; }
            set { rmsVoltageLevel = value; OnPropertyChanged("RMSVoltageLevel"); }
        }

        private double rmsCurrentLevel;
        public double RMSCurrentLevel
        {
            get { return rmsCurrentLevel; }
            set { rmsCurrentLevel = value; OnPropertyChanged("RMSCurrentLevel"); }
        }

        private double maxCurrentLevel;
        public double MaxCurrentLevel
        {
            get { return maxCurrentLevel; }
            set { maxCurrentLevel = value; OnPropertyChanged("MaxCurrentLevel"); }
        }

        private double measuredImpedance;
        public double MeasuredImpedance
        {
            get { return measuredImpedance; }
            set { measuredImpedance = value; OnPropertyChanged("MeasuredImpedance"); }
        }

        /// <summary>
        /// Unlike the measured values above, this flag is a setting the device receives.
        /// </summary>
        private bool twoOhmMode;
        public bool TwoOhmMode
        {
            get { return twoOhmMode; }
            // Every assignment sends a changeTwoOhmMode message addressed by channel number,
            // including those made by Reset, Load and readFromDocument. The modification date is
            // refreshed first.
            set { 
                twoOhmMode = value;
                this.OnPropertyChanged("TwoOhmMode");
                this.Parent.RefreshModificationDate();
                Message msg = new Message(Message.MessageType.changeTwoOhmMode, new object[] { (object)this.number }, new object[] { (object)twoOhmMode });
                this.Parent.sendMessage(msg);
            }
        }

        /// <summary>
        /// number is one-based, so output 3 takes entry 2 of each datasheet list. Each list is
        /// applied only when the datasheet provides it.
        /// </summary>
        public Output(int number, IChannelParent parent) : base(number, parent)
        {
            if (parent.getDatasheet().DefaultOutputNames != null)
                this.name = parent.getDatasheet().DefaultOutputNames[number - 1];
            if (parent.getDatasheet().MaxCurrentLevel != null)
                MaxCurrentLevel = parent.getDatasheet().MaxCurrentLevel[number - 1];
            MeasuredImpedance = 0.0;
        }

        /// <summary>
        /// Runs the base reset first, then restores the datasheet default name and clears the
        /// output-only settings. Here the default name list is read without a null check. Setting
        /// TwoOhmMode to false also sends that state to the device.
        /// </summary>
        public override void Reset(bool sendMessages)
        {
            base.Reset(sendMessages);
            List<string> strings = this.Parent.getDatasheet().DefaultOutputNames;

            this.Name = strings[this.Number - 1];
            this.ImagePath = null;
            this.Path = null;
            this.MeasuredImpedance = 0.0;
            this.TwoOhmMode = false;
        }
        /// <summary>
        /// Copies the base channel settings, then the output-only ones. An empty source name is
        /// replaced by the datasheet default for the source's number, so a loaded output does not
        /// end up unnamed.
        /// </summary>
        public void Load(Output output, bool disableLEDs, bool sendMessages)
        {
            base.Load((Channel)output, disableLEDs, sendMessages);
             if (output.name == "")
            {
                List<string> strings = this.Parent.getDatasheet().DefaultOutputNames;
                this.Name = strings[output.Number - 1];
            }
            this.ImagePath = output.imagePath;
            this.Path = output.path;
            this.TwoOhmMode = output.twoOhmMode;
        }

        /// <summary>
        /// Any equalizer change only marks the parent as modified.
        /// </summary>
        protected override void equalizer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.Parent.RefreshModificationDate();
        }

        // Saving and loading
        public void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("Output");

            this.Equalizer.WriteToDocument(writer);
            writer.WriteElementString("Delay", this.Delay.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("PhaseReversed", this.PhaseReversed.ToString().ToLower());
            writer.WriteElementString("Level", this.Level.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            this.Limiter.WriteToDocument(writer);
            writer.WriteElementString("MuteActivated", this.MuteActivated.ToString().ToLower());
            if (this.TwoOhmMode)
                writer.WriteElementString("TwoOhmMode", this.TwoOhmMode.ToString().ToLower());
            writer.WriteElementString("Name", this.Name);
            if (this.ImagePath != null) writer.WriteElementString("ImagePath", this.imagePath.ToString());
            if (this.path != null) writer.WriteElementString("Path", this.path.ToString());

            writer.WriteEndElement();
        }
        /// <summary>
        /// Builds a default output for the given number, then applies each child element in
        /// whatever order it appears. Unknown element names throw.
        /// </summary>
        public static Output readFromDocument(int number, IChannelParent parent, XmlReader reader)
        {
            Output output = new Output(number, parent);

            reader.MoveToContent();
            if (reader.Name == "Output")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }
            while (reader.Name != "Output" && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    // A Version element whose text is not "1.1" aborts loading with the version
                    // mismatch message.
                    case "Version":
                        reader.Read();
                        if (reader.Value != "1.1") throw new Exception(Resources.FileVersionDoesNotMatch);
                        reader.MoveToContent();
                        reader.Read();
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    // The value is read and discarded, so documents that contain this element
                    // still load.
                    case "GroupDelayActivated":
                        reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    case "Equalizer":
                        output.Equalizer = Equalizer.readFromDocument(output, reader);
                        reader.MoveToContent();
                        break;
                    case "Delay":
                        output.Delay = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "PhaseReversed":
                        output.PhaseReversed = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    case "Level":
                        output.Level = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "Limiter":
                        output.Limiter = Limiter.readFromDocument(output, reader);
                        reader.MoveToContent();
                        break;
                    case "Name":
                        output.Name = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    case "MuteActivated":
                        output.MuteActivated = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    case "TwoOhmMode":
                        // Goes through the setter, so a loaded true or false is also sent to the
                        // device.
                        output.TwoOhmMode = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    case "Path":
                        output.Path = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    case "ImagePath":
                        output.ImagePath = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
            return output;
        }

        /// <summary>
        /// Builds a block of quoted, comma-separated lines. The first line names the output by
        /// number, for example "LS 2" for output 2. Bypass, Gain and Delay are fixed text. Only the
        /// polarity line depends on this output, through PhaseReversed. A blank line follows the
        /// header group and the block ends with another.
        /// </summary>
        public String ExportOutputConfigToDocument()
        {
            String text = "";
            
            text += "\"Override Internal Filter\", \"LS " + this.Number.ToString() +"\"" + Environment.NewLine;
            text += "\"GFB\"" + Environment.NewLine;
            text += "\"Format\", \"General Lspk\"" + Environment.NewLine;
            text += "\"FormatVersion\", \"1.0\"" + Environment.NewLine + Environment.NewLine;

            text += "\"Bypass\", \"No\"" +        Environment.NewLine;
            text += "\"Gain\", 0"             +   Environment.NewLine;
            text += "\"Delay\", 0"            +          Environment.NewLine;
            text += "\"Invert Polarity\", \"" + this.PhaseReversed.ToYesNoString() + "\"" + Environment.NewLine + Environment.NewLine;

            return text;
        }
    }
}
