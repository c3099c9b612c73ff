using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management.Instrumentation;
using System.Xml;
using System.Xml.Serialization;
using LandeBex.Attributes;
using LandeBex.Properties;
using System.Runtime.Versioning;


namespace LandeBex.Models
{
    /// <summary>
    /// One steered beam of the array. Its setters check their ranges, then ask the owning preset to
    /// recompute only the part the change affects: delays, filters, opening delays, focus delays,
    /// or output levels.
    /// </summary>
    public class Beam : BaseModel
    {
        #region Private Attributes
        private double angle;
        private double openingAngleFIR;
        private double openingAngleDelay;
        private BeamEqualizer beamEqualizer;
        private BeamParameters beamParameters;
        private double focusDistance = 1000;
        private List<Output> outputs;
        private double level;
        private bool activated = true;
        private int speakerNumber;
        #endregion
        #region Public Properties
        public double Angle
        {
            get { return angle; }
            set
            {
                double min = -60;
                double max = 60;
                if (value < min)
                    throw new ArgumentException(string.Format(Resources.AngleMinExceptionString, min));
                if (value > max)
                    throw new ArgumentException(string.Format(Resources.AngleMaxExceptionString, max));

                angle = value;
                this.OnPropertyChanged("Angle");
                if (beamParameters.BeamPreset.GetSendMessagesActivated())
                    beamParameters.BeamPreset.Parent.UpdateDelaysAndPlotAsync();
            }
        }

        public double OpeningAngleFIR
        {
            get { return openingAngleFIR; }
            set
            {
                double min = 0;
                double max = 90;
                if (value < min)
                    throw new ArgumentException(string.Format(Resources.AngleMinExceptionString, min));
                if (value > max)
                    throw new ArgumentException(string.Format(Resources.AngleMaxExceptionString, max));

                openingAngleFIR = value;
                this.OnPropertyChanged("OpeningAngleFIR");
                if (beamParameters.BeamPreset.GetSendMessagesActivated())
                    beamParameters.BeamPreset.Parent.updateFiltersAndPlotAsync();
            }
        }

        public double OpeningAngleDelay
        {
            get { return openingAngleDelay; }
            set
            {
                double min = 0;
                double max = 90;
                if (value < min)
                    throw new ArgumentException(string.Format(Resources.AngleMinExceptionString, min));
                if (value > max)
                    throw new ArgumentException(string.Format(Resources.AngleMaxExceptionString, max));

                openingAngleDelay = value;
                this.OnPropertyChanged("OpeningAngleDelay");
                if (beamParameters.BeamPreset.GetSendMessagesActivated())
                    beamParameters.BeamPreset.Parent.updateOpeningDelaysAndPlotAsync();
            }
        }
        #endregion

        public double FocusDistance
        {
            get { return focusDistance; }
            set
            {
                int min = 1;
                int max = 1000;
                if (value < min)
                    throw new ArgumentException(string.Format(Resources.MinExceptionString, min) + " m.");
                if (value > max)
                    throw new ArgumentException(string.Format(Resources.MaxExceptionString, max) + " m.");

                focusDistance = value;
                this.OnPropertyChanged("FocusDistance");
                if (beamParameters.BeamPreset.GetSendMessagesActivated())
                    beamParameters.BeamPreset.Parent.UpdateFocusDelaysAndPlotAsync();
            }
        }
        #region Get/Set 
        public bool Activated
        {
            get { return activated; }
            set
            {
                activated = value;
                this.OnPropertyChanged("Activated");
            }
        }

        /// <summary>
        /// The number is 1-based and found by position in the parent's Beams list. It is 0 if the
        /// beam is not in that list.
        /// </summary>
        public int Number
        {
            get { return beamParameters.Beams.IndexOf(this) + 1; }
        }


        public BeamEqualizer BeamEqualizer
        {
            get { return beamEqualizer; }
            set { beamEqualizer = value; this.OnPropertyChanged("BeamEqualizer"); }
        }

        public BeamParameters BeamParameters
        {
            get { return beamParameters; }
            set { beamParameters = value; this.OnPropertyChanged("BeamParameters"); }
        }

        public List<Output> Outputs
        {
            get { return outputs; }
            set { outputs = value; this.OnPropertyChanged("Outputs"); }
        }
        /// <summary>
        /// The level must be at most 0. Each output gets the preset's optimization mask value at
        /// its own index plus this level. For example, a mask value of -3 and a level of -6 give an
        /// output level of -9.
        /// </summary>
        public double Level
        {
            get { return level; }
            set
            {
                double input = Convert.ToDouble(value);
                double max = 0;
                if (input > max)
                    throw new ArgumentException(string.Format(Resources.LevelException, max));

                level = input;
                if (outputs != null)
                {
                    foreach (Output output in outputs)
                    {
                        // Output.Number is 1-based, while the mask is indexed from 0.
                        output.Level = beamParameters.BeamPreset.OptimizationLevelMask[output.Number - 1] + level;
                    }
                    // This calls updatePlots directly rather than an async variant. The plots are
                    // only refreshed when outputs exist.
                    if (beamParameters.BeamPreset.GetSendMessagesActivated())
                        beamParameters.BeamPreset.Parent.updatePlots();
                }
                this.OnPropertyChanged("Level");
            }
        }

        public int SpeakerNumber
        {
            get { return speakerNumber; }
            set { speakerNumber = value; this.OnPropertyChanged("SpeakerNumber"); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The parent must not be null, because every validated setter reaches the preset through
        /// it.
        /// </summary>
        public Beam(BeamParameters beamParameters)
        {
            this.beamParameters = beamParameters;
            beamEqualizer = new BeamEqualizer(this);
        }
        #endregion


        public void writeToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("Beam");

            writer.WriteElementString("Angle", this.Angle.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("OpeningAngleFIR", this.OpeningAngleFIR.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("OpeningAngleDelay", this.OpeningAngleDelay.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FocusDistance", this.FocusDistance.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Level", this.Level.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("SpeakerNumber", this.SpeakerNumber.ToString(CultureInfo.InvariantCulture));
            this.beamEqualizer.WriteToDocument(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// The beam outputs are updated before any child is read, so that a Level element can apply
        /// the mask to existing outputs.
        /// </summary>
        public static Beam readFromDocument(BeamParameters parent, XmlReader reader)
        {
            Beam rtn = new Beam(parent);
            rtn.BeamParameters.updateBeamOutputs();
            reader.MoveToContent();
            if (reader.Name == "Beam")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }

            while (reader.Name != "Beam" && !(reader.NodeType == XmlNodeType.EndElement))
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
                    case "Angle":
                        rtn.Angle = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "OpeningAngleFIR":
                        rtn.OpeningAngleFIR = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    // The older element name is read into OpeningAngleDelay, so that files written
                    // under that name still load.
                    case "OpeningAngle"://hmm..setting old name...
                    case "OpeningAngleDelay":
                        rtn.OpeningAngleDelay = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "FocusDistance":
                        rtn.FocusDistance = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "Level":
                        rtn.Level = reader.ReadElementContentAsDouble();
                        reader.MoveToContent();
                        break;
                    case "SpeakerNumber":
                        rtn.SpeakerNumber = reader.ReadElementContentAsInt();
                        reader.MoveToContent();
                        break;
                    case "BeamEqualizer":
                        rtn.BeamEqualizer = BeamEqualizer.readFromDocument(rtn, reader);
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

        /// <summary>
        /// Every value goes through its setter, so range checks and recalculations run for each
        /// one. The equalizer is loaded first without creating filters, and its Numbers are copied
        /// last.
        /// </summary>
        public void Load(Beam beam)
        {
            this.BeamEqualizer.LoadWithoutCreatingFilters(beam.beamEqualizer);
            this.Activated = beam.Activated;
            this.Level = beam.Level;
            this.Angle = beam.Angle;
            this.OpeningAngleDelay = beam.OpeningAngleDelay;
            this.OpeningAngleFIR = beam.OpeningAngleFIR;
            this.FocusDistance = beam.FocusDistance;
            this.SpeakerNumber = beam.SpeakerNumber;
            this.BeamEqualizer.Numbers = beam.BeamEqualizer.Numbers;

        }
    }
}
