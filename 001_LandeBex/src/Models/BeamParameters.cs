/*
 * Keeps the ordered collection of beams for one BeamPreset and divides that preset's outputs among
 * them: each beam first gets a speaker count, then a contiguous run of outputs, taken in reverse
 * order when the array is mounted upside down. Edits to the collection, and changes to the
 * optimization settings, push updates to the parent device, but only while the preset has message
 * sending activated (collection edits also do so in demo mode). The beams and optimization
 * settings can be written to and read from XML. An instance read from XML can be copied into a
 * live one, which rebuilds the beams, re-derives filters and, if asked, re-sends gains, delays and
 * bypass states.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using LandeBex.Enums;
using LandeBex.Properties;

namespace LandeBex.Models
{
    /// <summary>
    /// Class for the BeamParameters. Contains the beams
    /// </summary>
    public class BeamParameters : INotifyPropertyChanged
    {
        private ObservableCollection<Beam> beams;
        /// <summary>
        /// The setter detaches the handler from the old collection before swapping, so edits to a
        /// replaced collection no longer trigger output updates. The PropertyChanged event is
        /// raised before the new collection is hooked.
        /// </summary>
        public ObservableCollection<Beam> Beams { get => beams; set { 
                if(beams != null)
                    beams.CollectionChanged -= Beams_CollectionChanged;
                beams = value;
                OnPropertyChanged("Beams");
                beams.CollectionChanged += Beams_CollectionChanged;
            } }

        /// <summary>
        /// Any add, remove or clear of beams re-derives the speaker counts first and then the
        /// output assignment, because the assignment reads those counts. With messages off and not
        /// in demo mode nothing happens, so callers such as Load must run both steps themselves.
        /// </summary>
        private void Beams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (beamPreset.GetSendMessagesActivated() || beamPreset.Parent.IsDemo)
            {
                updateBeamSplitPoints();
                updateBeamOutputs();
                OnPropertyChanged("Beams");
                beamPreset.Parent.updateAllAsync();
            }
        }
        private int optimizationStrength;
        public int OptimizationStrength { get => optimizationStrength;
            set { optimizationStrength = value;
                OnPropertyChanged("OptimizationStrength");
                // Changing the strength re-runs gain computation and plotting on the parent device
                // only while messages are activated.
                if (beamPreset.GetSendMessagesActivated())
                    beamPreset.Parent.updateGainsAndPlotAsync();
            }
        }
        private OptimizationTypeEnum optimizationType;
        public OptimizationTypeEnum OptimizationType { get => optimizationType; set { optimizationType = value; OnPropertyChanged("OptimizationType");
                if (beamPreset.GetSendMessagesActivated())
                    beamPreset.Parent.updateGainsAndPlotAsync();
            } }

        private BeamPreset beamPreset;
        public BeamPreset BeamPreset { get => beamPreset; }
        
        /// <summary>
        /// Constructor which only creates a collection of beams
        /// </summary>
        /// <param name="parent">Parent device which brings the DataSheet for creation</param>
        /// <param name="addSingleBeam">Whether a single beam, covering all outputs shall be added by default</param>
        public BeamParameters(BeamPreset parent, bool addSingleBeam)
        {
            // beamPreset must be assigned before Beams, because the Add below raises
            // CollectionChanged and its handler dereferences beamPreset.
            beamPreset = parent;
            Beams = new ObservableCollection<Beam>();
            if (addSingleBeam)
                Beams.Add(new Beam(this));
        }

        /// <summary>
        /// Updates the beam split points so that the outputs are split evenly to the ressources from the dataSheet.
        /// Numbers are assigned equally to all beams, unless the split is not even (e.g. 5 outputs and 3 beams lead to 1,3,1 outputs, the middle beam taking the remainder)
        /// </summary>
        public void updateBeamSplitPoints()
        {
            if (beams.Count == 0)
                return;
            // Worked values: 5 outputs and 3 beams give floor(5/3)=1 for the outer beams and
            // 5-1-1=3 for the middle one. 8 outputs and 4 beams give 2 each. With 2 or 4 beams the
            // counts come from integer division, so 9 outputs and 2 beams give 4 and 4.
            switch (Beams.Count)
            {
                case 1:
                // Counts other than 2, 3 or 4 fall here and set only the first beam, to the full
                // output count.
                default:
                    Beams[0].SpeakerNumber = beamPreset.Parent.DataSheet.NumberOfOutputs;
                    break;
                case 2:
                    Beams[0].SpeakerNumber = beamPreset.Parent.DataSheet.NumberOfOutputs / Beams.Count;
                    Beams[1].SpeakerNumber = beamPreset.Parent.DataSheet.NumberOfOutputs / Beams.Count;
                    break;
                case 3:
                    Beams[0].SpeakerNumber = (int)Math.Floor((double)beamPreset.Parent.DataSheet.NumberOfOutputs / (double)Beams.Count);
                    Beams[2].SpeakerNumber = (int)Math.Floor((double)beamPreset.Parent.DataSheet.NumberOfOutputs / (double)Beams.Count);
                    Beams[1].SpeakerNumber = beamPreset.Parent.DataSheet.NumberOfOutputs - Beams[0].SpeakerNumber - Beams[2].SpeakerNumber;
                    break;
                case 4:
                    Beams[0].SpeakerNumber = beamPreset.Parent.DataSheet.NumberOfOutputs / Beams.Count;
                    Beams[1].SpeakerNumber = beamPreset.Parent.DataSheet.NumberOfOutputs / Beams.Count;
                    Beams[2].SpeakerNumber = beamPreset.Parent.DataSheet.NumberOfOutputs / Beams.Count;
                    Beams[3].SpeakerNumber = beamPreset.Parent.DataSheet.NumberOfOutputs / Beams.Count;
                    break;
            }
        }

        /// <summary>
        /// Updates the beams outputs collections so that it covers all outputs from the BeamPresets outputs collection.
        /// Consider upside down
        /// </summary>
        public void updateBeamOutputs()
        {
            // i is a running index shared across all beams, so each beam continues where the
            // previous one stopped. beam tracks the foreach position, which makes Beams[beam] the
            // same object as b. The speaker counts must not add up to more than
            // beamPreset.Outputs.Count, or the indexing runs past the collection.
            int i = 0, beam = 0;
            if (beamPreset.MechanicalParameters.UpsideDown)
            {
                foreach (Beam b in Beams)
                {
                    b.Outputs = new List<Output>();
                    for (int output = 0; output < Beams[beam].SpeakerNumber; output++)
                    {
                        // Upside down, outputs are consumed from the end. With 6 outputs and beams
                        // of 2 and 4, beam 0 gets outputs 5,4 and beam 1 gets 3,2,1,0.
                        b.Outputs.Add(beamPreset.Outputs[beamPreset.Outputs.Count - i - 1]);
                        i++;
                    }
                    beam++;
                }
            }
            else
            {
                foreach (Beam b in Beams)
                {
                    b.Outputs = new List<Output>();
                    for (int output = 0; output < Beams[beam].SpeakerNumber; output++)
                    {
                        b.Outputs.Add(beamPreset.Outputs[i]);
                        i++;
                    }
                    beam++;
                }
            }
        }

        /// <summary>
        /// Resets all beam filters
        /// </summary>
        public void resetBeamFilters()
        {
            // Removes every concrete filter the beam filters generated from the equalizer of the
            // channel that owns it. IIR filters go through removeIIRFilter, while FIR filters are
            // removed straight from the FIRFilters collection.
            foreach (Beam b in beams)
            {
                foreach (BeamFilter bf in b.BeamEqualizer.IIRFilters)
                {
                    foreach (Filter f in bf.Filters)
                    {
                        f.Parent.getChannel().Equalizer.removeIIRFilter(f);
                    }
                }
                foreach (BeamFilter bf in b.BeamEqualizer.FIRFilters)
                {
                    foreach (Filter f in bf.Filters)
                    {
                        f.Parent.getChannel().Equalizer.FIRFilters.Remove(f);
                    }
                }
            }
        }

        /// <summary>
        /// Updates beam filters from settings
        /// </summary>
        public void updateBeamFilters()
        {
            // Regenerates the concrete per-output filters from each beam filter's settings, IIR
            // first and then FIR.
            foreach (Beam b in beams)
            {
                foreach (BeamFilter bf in b.BeamEqualizer.IIRFilters)
                {
                    bf.createFilters();
                }
                foreach (BeamFilter bf in b.BeamEqualizer.FIRFilters)
                {
                    bf.createFilters();
                }
            }
        }
        
        /// <summary>
        /// Resets the BeamParameters and all child objects
        /// </summary>
        public void Reset()
        {
            // Clearing and adding go through the UI dispatcher because the collection raises
            // CollectionChanged, which bound WPF views must receive on their own thread. The split
            // steps after it run on the calling thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Beams.Clear();
                Beams.Add(new Beam(this));
            }));
            // Split points and outputs are recomputed explicitly, because the CollectionChanged
            // handler does that only when messages are activated or in demo mode.
            updateBeamSplitPoints();
            updateBeamOutputs();

            // These go through the property setters, so they also trigger a gain update when
            // messages are activated.
            OptimizationStrength = 0;
            OptimizationType = OptimizationTypeEnum.Hamming;
            OnPropertyChanged("Beams");
            OnPropertyChanged("Optimization");
            OnPropertyChanged("OptimizationType");
        }

        public void writeToDocument(XmlWriter writer)
        {
            // Element layout produced: BeamParameters containing Beams (one child per beam), then
            // Optimization and OptimizationType. readFromDocument expects this same layout.
            writer.WriteStartElement("BeamParameters");
            writer.WriteStartElement("Beams");
            foreach (Beam b in beams)
                b.writeToDocument(writer);
            writer.WriteEndElement();
            // The strength is formatted with a fixed en-GB culture, so the text does not depend on
            // the machine's culture.
            writer.WriteElementString("Optimization", OptimizationStrength.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
            writer.WriteElementString("OptimizationType", this.OptimizationType.ToString());
            writer.WriteEndElement();
        }

        public static BeamParameters readFromDocument(BeamPreset parent, XmlReader reader)
        {
            // Created without a default beam, so the result holds only the beams found in the XML.
            BeamParameters bp = new BeamParameters(parent, addSingleBeam: false);
            reader.MoveToContent();
            if (reader.Name == "BeamParameters")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }
            // Reads children in any order until the closing BeamParameters tag. Any element name
            // not handled below throws.
            while (reader.Name != "BeamParameters" && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    // An optional Version element must contain exactly "1.1", otherwise loading
                    // throws. The two Read calls step onto the text node and then onto the end
                    // tag.
                    case "Version":
                        reader.Read();
                        if (reader.Value != "1.1")
                            throw new Exception(Resources.FileVersionDoesNotMatch);
                        reader.Read();
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "Beams":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        while (reader.Name == "Beam")
                        {
                            // Each Add raises CollectionChanged on the new instance, which checks
                            // the parent preset's send-messages flag.
                            bp.Beams.Add(Beam.readFromDocument(bp, reader));
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "Optimization":
                        bp.OptimizationStrength = reader.ReadElementContentAsInt();
                        reader.MoveToContent();
                        break;
                    case "OptimizationType":
                        // Enum.Parse throws if the text is not an OptimizationTypeEnum member
                        // name.
                        bp.OptimizationType = (OptimizationTypeEnum)Enum.Parse(typeof(OptimizationTypeEnum), reader.ReadElementContentAsString());
                        reader.MoveToContent();
                        break;
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
            reader.MoveToContent();
            return bp;
        }

        public void Load(BeamParameters beamParameters, bool sendMessages)
        {
            // Messages are switched off on the given instance's preset so the Clear and Add below
            // do not trigger device updates. They are switched back on only when sendMessages is
            // true, and otherwise stay off.
            beamParameters.BeamPreset.SetSendMessagesActivated(false);
            // The current outputs' equalizers are reset before the beams are cleared, since after
            // Clear those outputs are no longer reachable through the beams.
            foreach(Beam b in Beams)
            {
                foreach (Models.Output o in b.Outputs)
                    o.Equalizer.Reset(sendMessages: false);
            }
            beams.Clear();
            OptimizationStrength = beamParameters.OptimizationStrength;
            OptimizationType = beamParameters.OptimizationType;
            foreach (Beam loadedBeam in beamParameters.beams)
            {
                // A new Beam owned by this instance is added first and then fills itself from the
                // loaded beam, so the loaded objects are not put into this collection.
                Beam beam = new Beam(this);
                beams.Add(beam);
                beam.Load(loadedBeam);
            }
            updateBeamSplitPoints();
            updateBeamOutputs();
            foreach (Beam b in beams)
            {
                foreach (Output o in b.Outputs)
                {
                    // The beam-level bypass flags are copied onto every output of the beam before
                    // any messages are sent.
                    o.Equalizer.IIRBypassed = b.BeamEqualizer.IIRBypassed;
                    o.Equalizer.FIRBypassed = b.BeamEqualizer.FIRBypassed;
                }
            }
            foreach (Beam b in beams)
            {
                foreach (BeamFilter bf in b.BeamEqualizer.IIRFilters)
                {
                    bf.createFilters();
                }
                foreach (BeamFilter bf in b.BeamEqualizer.FIRFilters)
                {
                    bf.createFilters();
                }
                // After filters are rebuilt, each beam's IIR and FIR response curves are
                // recomputed for display.
                b.BeamEqualizer.updateIirTransferFunctionPoints();
                b.BeamEqualizer.updateFirTransferFunctionPoints();
            }
            if (sendMessages)
            {
                // With messages active again, gains, tilt delays and opening-angle delays are
                // pushed, then each output's bypass states are re-sent from its beam.
                beamParameters.BeamPreset.SetSendMessagesActivated(true);
                beamPreset.updateADOGains();
                beamPreset.updateTiltAngleDelays();
                beamPreset.updateOpeningAngleDelays();
                foreach (Beam b in beams)
                {
                    foreach(Output o in b.Outputs)
                    {
                        o.Equalizer.setFIRBypassed(b.BeamEqualizer.FIRBypassed, false, true);
                        o.Equalizer.setIIRBypassed(b.BeamEqualizer.IIRBypassed, false, true);
                    }
                }
            }
            OnPropertyChanged("Beams");
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Keeps the event's backing field out of serialization, so subscribers are not serialized
        /// with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
