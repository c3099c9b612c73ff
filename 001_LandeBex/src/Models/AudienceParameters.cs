using System;
using System.Globalization;
using System.Xml;

namespace LandeBex.Models
{
    /// <summary>
    /// Audience area of one beam preset. Height and Depth are in metres, and ListeningHeight must
    /// stay between 0 and Height. Setting any of them refreshes the plots of the owning preset, but
    /// only while message sending is activated.
    /// </summary>
    public class AudienceParameters : BaseModel
    {
        #region Private Attributes
        private BeamPreset beamPreset;
        #endregion

        #region Public Properties
        /// <summary>
        /// Height is not checked against ListeningHeight. Lowering it below the current
        /// ListeningHeight leaves that value out of range until ListeningHeight is set again.
        /// </summary>
        public double Height
        {
            get { return height; }
            set 
            { 
                height = value;
                this.OnPropertyChanged("Height");
                if (beamPreset.GetSendMessagesActivated())
                    beamPreset.Parent.updatePlotsAsync();
            }
        }
        public double Depth
        {
            get { return depth; }
            set
            {
                depth = value;
                this.OnPropertyChanged("Depth");
                if (beamPreset.GetSendMessagesActivated())
                    beamPreset.Parent.updatePlotsAsync();
            }
        }
        /// <summary>
        /// The upper bound is read from Height at the moment of the set. Height must therefore be
        /// assigned before ListeningHeight, or a valid value will throw.
        /// </summary>
        public double ListeningHeight
        {
            get { return listeningHeight; }
            set
            {
                double min = 0;
                double max = Height;
                if (value < min)
                    throw new System.ArgumentException(string.Format(Properties.Resources.MinExceptionString, min) + " m.");
                if (value > max)
                    throw new System.ArgumentException(string.Format(Properties.Resources.MaxExceptionString, max) + " m.");

                listeningHeight = value;
                this.OnPropertyChanged("ListeningHeight");
                if (beamPreset.GetSendMessagesActivated())
                    beamPreset.Parent.updatePlotsAsync();
            }
        }
        #endregion

        #region Private Attributes
        private double height = 5;
        private double depth = 20;
        private double listeningHeight = 1.2;
        #endregion

        #region Constructor
        /// <summary>
        /// The parent is dereferenced in every setter, so it must not be null.
        /// </summary>
        public AudienceParameters(BeamPreset parent)
        {
            this.beamPreset = parent;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Height is set before ListeningHeight so that 1.2 passes the check against a height of 5.
        /// </summary>
        public void Reset()
        {
            Depth = 20;
            Height = 5;
            ListeningHeight = 1.2;
        }
        #endregion

        #region Reading/writing Lza file
        /// <summary>
        /// A fixed culture is used so that the decimal separator is always a point, whatever the
        /// user's locale. For example, 1.2 is written as "1.2", not "1,2".
        /// </summary>
        public void writeToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("AudienceParameters");

            writer.WriteElementString("Height", this.Height.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("Depth", this.Depth.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("ListeningHeight", this.ListeningHeight.ToString(CultureInfo.CreateSpecificCulture("en-GB")));

            writer.WriteEndElement();
        }

        /// <summary>
        /// This reads an AudienceParameters element, or only its children if the reader is already
        /// inside it. Any unknown child element throws, and a Version other than "1.1" throws.
        /// Values pass through the property setters, so an out-of-range value throws here as well.
        /// </summary>
        public static AudienceParameters readFromDocument(BeamPreset parent, XmlReader reader)
        {
            AudienceParameters rtn= new AudienceParameters(parent);

            reader.MoveToContent();
            if (reader.Name == "AudienceParameters")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }

            // The loop stops at the closing tag. The ReadEndElement that follows consumes that
            // tag.
            while (reader.Name != "AudienceParameters" && !(reader.NodeType == XmlNodeType.EndElement))
            {
                switch (reader.Name)
                {
                    case "Version":
                        reader.Read();
                        if (reader.Value != "1.1")
                        {
                            throw new Exception(Properties.Resources.FileVersionDoesNotMatch);
                        }
                        reader.Read();
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "Height":
                        rtn.Height = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "Depth":
                        rtn.Depth = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "ListeningHeight":
                        // The Height element must come before ListeningHeight in the file.
                        // Otherwise the default height of 5 is used as the upper bound.
                        rtn.ListeningHeight = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
            reader.MoveToContent();

            return rtn;
        }

        #endregion


        /// <summary>
        /// Values are copied through the setters, so each assignment can trigger a plot refresh.
        /// Height is copied first so that the ListeningHeight check uses the new height.
        /// </summary>
        public void Load(AudienceParameters audienceParameters)
        {
            this.Height = audienceParameters.Height;
            this.Depth = audienceParameters.Depth;
            this.ListeningHeight = audienceParameters.ListeningHeight;
        }
    } 
}
