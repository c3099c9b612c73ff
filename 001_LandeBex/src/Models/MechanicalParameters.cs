using System;
using System.Linq;
using System.Xml;
using LandeBex.Misc;

namespace LandeBex.Models
{
    /// <summary>
    /// Class <c>MechanicalParameters</c> stores the mecahnical parameters of a beam loudspeaking system.
    /// </summary>
    public class MechanicalParameters: BaseModel
    {
        /// <summary>
        /// Backing fields for the tilt angle.
        /// </summary>
        private double tiltAngle;
        /// <summary>
        /// Backing field for the upside down mounting of a beam electronics.
        /// </summary>
        private bool upsideDown;

        /// <summary>
        /// Padding field for the x-position of the center of the array.
        /// </summary>
        private double xPositionCenter = 0.1;
        /// <summary>
        /// Backing fields for the y-position of the center of the array.
        /// </summary>
        private double yPositionCenter = 2;

        /// <summary>
        /// Variable for upside-down mode.
        /// </summary>
        private int sign = 1;

        /// <summary>
        /// Owning preset; the setters read its room size, data sheet and message switch, so it must
        /// be set before any property is assigned.
        /// </summary>
        private BeamPreset beamPreset;

        public double XPositionCenter
        {
            get
            {
                return xPositionCenter;
            }
            set
            {
                double minXPosition = 0;
                // The allowed range is 0 up to the room depth; a value outside it throws and
                // leaves the stored value unchanged.
                double maxXPosition = beamPreset.AudienceParameters.Depth;

                if (value < minXPosition)
                {
                    throw new ArgumentException(string.Format(Properties.Resources.MinExceptionString, minXPosition) + " m.");
                }
                if (value > maxXPosition)
                {
                    throw new ArgumentException(string.Format(Properties.Resources.MaxExceptionString, maxXPosition) + " m.");
                }

                xPositionCenter = value;
                OnPropertyChanged("XPositionCenter");
                // Plots are refreshed only while the preset allows sending messages, so bulk loads
                // can set values without redrawing each time.
                if (beamPreset.GetSendMessagesActivated()) beamPreset.Parent.updatePlotsAsync();
            }
        }

        public double YPositionCenter
        {
            get
            {
                return yPositionCenter;
            }
            set
            {
                double minYPosition = 0;
                double maxYPosition = beamPreset.AudienceParameters.Height;

                if (value < minYPosition)
                {
                    throw new ArgumentException(string.Format(Properties.Resources.MinExceptionString, minYPosition) + " m.");
                }
                if (value > maxYPosition)
                {
                    throw new ArgumentException(string.Format(Properties.Resources.MaxExceptionString, maxYPosition) + " m.");
                }

                yPositionCenter = value;
                OnPropertyChanged("YPositionCenter");
                // Bottom and top are derived from the center, so their bindings are notified here
                // as well.
                OnPropertyChanged("YPositionBottom");
                OnPropertyChanged("YPositionTop");
                if (beamPreset.GetSendMessagesActivated()) beamPreset.Parent.updatePlotsAsync();
            }
        }

        public double YPositionBottom
        {
            get
            {
                // The angle is negated, but cosine is even, so the sign has no effect on the
                // result.
                double tiltAngleRadian = -Misc.Angles.degreeToRadian(this.tiltAngle);
                // Half the enclosure height projected onto the vertical axis; a 1.2 m enclosure
                // tilted 60 degrees gives 2 - 0.6 * 0.5 = 1.7 m for a center at 2 m. The data
                // sheet must be a BeamDataSheet, otherwise the cast yields null and this throws.
                return yPositionCenter - (beamPreset.Parent.DataSheet as BeamDataSheet).EnclosureHeight / 2.0 * Math.Cos(tiltAngleRadian);
            }
            set
            {
                double tiltAngleRadian = -Misc.Angles.degreeToRadian(this.tiltAngle);
                // Converts the bottom edge back to a center and goes through YPositionCenter, so
                // the room-height check applies to the center, not to the edge.
                YPositionCenter = value + (beamPreset.Parent.DataSheet as BeamDataSheet).EnclosureHeight / 2.0 * Math.Cos(tiltAngleRadian);

                OnPropertyChanged("YPositionBottom");
                OnPropertyChanged("YPositionTop");
            }
        }

        public double YPositionTop
        {
            get
            {
                double tiltAngleRadian = -Misc.Angles.degreeToRadian(this.tiltAngle);
                return yPositionCenter + (beamPreset.Parent.DataSheet as BeamDataSheet).EnclosureHeight / 2.0 * Math.Cos(tiltAngleRadian);
            }
            set
            {
                double tiltAngleRadian = -Misc.Angles.degreeToRadian(this.tiltAngle);
                // The top edge minus the half projected height gives the center, mirroring
                // YPositionBottom.
                YPositionCenter = value - (beamPreset.Parent.DataSheet as BeamDataSheet).EnclosureHeight / 2.0 * Math.Cos(tiltAngleRadian);

                OnPropertyChanged("YPositionBottom");
                OnPropertyChanged("YPositionTop");
            }
        }

        public double TiltAngle
        {
            get
            {
                return tiltAngle;
            }
            set
            {
                double minTilt = -90;
                double maxTilt = 90;

                // Tilt must lie within -90 to 90 degrees inclusive.
                if (value < minTilt)
                {
                    throw new ArgumentException(string.Format(Properties.Resources.AngleMinExceptionString, minTilt));
                }
                if (value > maxTilt)
                {
                    throw new ArgumentException(string.Format(Properties.Resources.AngleMaxExceptionString, maxTilt));
                }

                tiltAngle = value;
                OnPropertyChanged("TiltAngle");
                // The projected height depends on the tilt, so the edge positions change with it.
                OnPropertyChanged("YPositionBottom");
                OnPropertyChanged("YPositionTop");
                if (beamPreset.GetSendMessagesActivated()) beamPreset.Parent.updatePlotsAsync();
            }
        }

        /// <summary>
        /// Upside down mounting of beamer electronics.
        /// </summary>
        public bool UpsideDown
        {
            get
            {
                return upsideDown;
            }
            set
            {
                upsideDown = value;
                // Sign is kept as -1 or 1 so that callers can multiply by it instead of branching
                // on the flag.
                if (upsideDown)
                {
                    sign = -1;
                }
                else
                {
                    sign = 1;
                }
                OnPropertyChanged("UpsideDown");
                OnPropertyChanged("YPositionBottom");
                OnPropertyChanged("YPositionTop");

                // Beam outputs depend on the mounting direction and are recomputed before the
                // device update.
                beamPreset.BeamParameters.updateBeamOutputs();

                // Unlike the position setters, this triggers a full update rather than only a plot
                // refresh.
                if (beamPreset.GetSendMessagesActivated()) beamPreset.Parent.updateAllAsync();
            }
        }

        /// <summary>
        /// Upside down correction term.
        /// </summary>
        public int Sign
        {
            get
            {
                return sign;
            }
            // Setting Sign directly does not change UpsideDown and raises no notification, so the
            // two can disagree.
            set
            {
                sign = value;
            }
        }

        /// <summary>
        /// Constructor for MechanicalParameters
        /// </summary>
        /// <param name="beamPreset">Preset containing this MechanicalPatrameters</param>
        public MechanicalParameters(BeamPreset beamPreset)
        {
            this.beamPreset = beamPreset;
        }

        /// <summary>
        /// Resets all values
        /// </summary>
        public void Reset()
        {
            // Position is set before tilt and mounting, and each setter checks against the current
            // room size, so the defaults must fit the room.
            XPositionCenter = 0.1;
            YPositionCenter = 2;
            TiltAngle = 0;
            UpsideDown = false;
        }

        /// <summary>
        /// Writes this MechanicalParameters as an XML element to the LandeBex save file.
        /// </summary>
        /// <param name="writer">XmlWriter used to write to the disk.</param>
        public void writeToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("MechanicalParameters");
            // A fixed culture keeps the decimal point stable across machines, so files stay
            // readable in any locale.
            writer.WriteElementString("XPositionCenter", XPositionCenter.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("YPositionCenter", YPositionCenter.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("TiltAngle", TiltAngle.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
            // Written in lowercase because the XML boolean reader accepts "true" and "false" but
            // not "True".
            writer.WriteElementString("UpsideDown", UpsideDown.ToString().ToLower());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a MechanicalParameters from a LandeBex save file.
        /// </summary>
        /// <param name="parent">BeamPreset which will contain the MechanicalParameters read.</param>
        /// <param name="reader">XmlReader used to read from the disk.</param>
        /// <returns>The MechanicalParameters instance read from disk.</returns>
        public static MechanicalParameters readFromDocument(BeamPreset parent, XmlReader reader)
        {
            MechanicalParameters mechanicalParameters = new MechanicalParameters(parent);

            reader.MoveToContent();

            // The wrapper element is optional; the reader may already be positioned on the first
            // child.
            if (reader.Name == "MechanicalParameters")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }

            // Loops until the closing MechanicalParameters tag; an unknown child element aborts
            // the whole load.
            while (reader.Name != "MechanicalParameters" && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "Version":
                        reader.Read();
                        // Only version "1.1" is accepted; any other value throws.
                        if (reader.Value != "1.1")
                        {
                            throw (new Exception(Properties.Resources.FileVersionDoesNotMatch));
                        }
                        reader.Read();
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "XPositionCenter":
                        // Assigned through the validating setter, so a value outside the room
                        // throws during loading.
                        mechanicalParameters.XPositionCenter = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "YPositionCenter":
                        mechanicalParameters.YPositionCenter = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "TiltAngle":
                        mechanicalParameters.TiltAngle = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "UpsideDown":
                        mechanicalParameters.UpsideDown = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    default:
                        throw (new Exception("Cannot parse:" + reader.Name));
                }
                reader.MoveToContent();
            }

            // Consumes the closing tag so that the caller continues at the next sibling.
            reader.ReadEndElement();
            reader.MoveToContent();

            return mechanicalParameters;
        }

        /// <summary>
        /// Loads all data from another instance into this one.
        /// </summary>
        /// <param name="mechanicalParameters">The source instance.</param>
        public void Load(MechanicalParameters mechanicalParameters)
        {
            // X and Y are copied before tilt and mounting, in the same order as in Reset.
            XPositionCenter = mechanicalParameters.XPositionCenter;
            YPositionCenter = mechanicalParameters.YPositionCenter;
            TiltAngle = mechanicalParameters.TiltAngle;
            UpsideDown = mechanicalParameters.UpsideDown;
        }
    }
}
