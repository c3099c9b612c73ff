using LandeBex.Enums;
using LandeBex.Misc;
using LandeBex.Properties;
using LandeBex.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Xml;

namespace LandeBex.Models
{
    /// <summary>
    /// Equalizer of one beam: holds the beam's IIR and FIR beam filters, their bypass switches and
    /// the combined transfer function of each group sampled on the shared frequency grid, and reads
    /// and writes them as a "BeamEqualizer" XML element.
    /// </summary>
    public class BeamEqualizer : INotifyPropertyChanged, IWriteableToDocument
    {
        #region Properties

        private bool isFIRPlotInconsistent;
        public bool IsFIRPlotInconsistent
        {
            get { return isFIRPlotInconsistent; }
            set 
            { 
                isFIRPlotInconsistent = value; 
                OnPropertyChanged("IsFIRPlotInconsistent");
            }
        }

        private List<double> firTheoreticalMagnitudePoints = new List<double>();
        public List<double> FirTheoreticalMagnitudePoints
        {
            get { return firTheoreticalMagnitudePoints; }
            set 
            { 
                firTheoreticalMagnitudePoints = value; 
                OnPropertyChanged("FirTheoreticalMagnitudePoints");
            }
        }

        private List<double> firMagnitudePoints = new List<double>();
        public List<double> FirMagnitudePoints
        {
            get { return firMagnitudePoints; }
            set 
            { 
                firMagnitudePoints = value; 
                OnPropertyChanged("FirMagnitudePoints");
            }
        }

        private Complex[] firTransferFunctionPoints;
        public Complex[] FirTransferFunctionPoints
        {
            get { return firTransferFunctionPoints; }
            set 
            { 
                firTransferFunctionPoints = value; 
                OnPropertyChanged("FirTransferFunctionPoints");
            }
        }

        private Complex[] iirTransferFunctionPoints;
        public Complex[] IirTransferFunctionPoints
        {
            get { return iirTransferFunctionPoints; }
            set 
            { 
                iirTransferFunctionPoints = value; 
                OnPropertyChanged("IirTransferFunctionPoints");
            }
        }

        private MyBindingList<BeamFilter> iirFilters= new MyBindingList<BeamFilter>();
        public MyBindingList<BeamFilter> IIRFilters
        {
            get { return iirFilters; }
            set 
            { 
                // Unhooks the old list so a replaced list no longer recomputes this equalizer's
                // response when it changes.
                if (iirFilters != null) 
                { 
                    iirFilters.ListChanged -= iirFilters_ListChanged; 
                }
                iirFilters = value; 
                iirFilters.ListChanged += iirFilters_ListChanged;
                OnPropertyChanged("IIRFilters");
            }
        }

        private MyBindingList<BeamFilter> firFilters = new MyBindingList<BeamFilter>();
        public MyBindingList<BeamFilter> FIRFilters
        {
            get { return firFilters; }
            set 
            { 
                if (firFilters != null) 
                { 
                    firFilters.ListChanged -= firFilters_ListChanged; 
                }
                firFilters = value; 
                firFilters.ListChanged += firFilters_ListChanged;
                OnPropertyChanged("FIRFilters");
            }
        }

        /// <summary>
        /// Any edit to the IIR list recomputes the IIR response before notifying, so listeners read
        /// current points.
        /// </summary>
        private void iirFilters_ListChanged(object sender, ListChangedEventArgs e)
        {
            updateIirTransferFunctionPoints();
            OnPropertyChanged("IIRFilters");
        }

        /// <summary>
        /// Unlike the IIR list, a change here does not recompute the FIR points; callers must call
        /// updateFirTransferFunctionPoints themselves.
        /// </summary>
        private void firFilters_ListChanged(object sender, ListChangedEventArgs e)
        {
            OnPropertyChanged("FIRFilters");
        }

        private bool iirBypassed;
        public bool IIRBypassed
        {
            get { return iirBypassed; }
            set 
            { 
                iirBypassed = value;
                updateIirTransferFunctionPoints();
                OnPropertyChanged("IIRBypassed"); 
            }
        }

        private bool firBypassed;
        public bool FIRBypassed
        {
            get { return firBypassed; }
            set 
            { 
                firBypassed = value;
                updateFirTransferFunctionPoints();
                OnPropertyChanged("FIRBypassed"); 
            }
        }

        /// <summary>
        /// One slot per IIR filter the datasheet allows; true marks a slot number taken by a beam
        /// filter.
        /// </summary>
        private bool[] numbers;
        public bool[] Numbers
        {
            get { return numbers; }
            set 
            { 
                numbers = value;
                OnPropertyChanged("Numbers"); 
            }
        }

        public Beam Parent
        {
            get;
            set;
        }
        #endregion Properties

        public BeamEqualizer(Beam parentParameter)
        {
            Parent = parentParameter;

            FIRFilters = new MyBindingList<BeamFilter>();
            IIRFilters = new MyBindingList<BeamFilter>();

            // Both response arrays are sized by FrequencyBinCount and start at 1 (0 dB, no phase),
            // the response of an empty filter chain.
            firTransferFunctionPoints = new Complex[Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.FrequencyBinCount];
            for (int i = 0; i < firTransferFunctionPoints.Length; i++)
            {
                firTransferFunctionPoints[i] = Complex.One;
            }

            iirTransferFunctionPoints = new Complex[Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.FrequencyBinCount];
            for (int i = 0; i < iirTransferFunctionPoints.Length; i++)
            {
                iirTransferFunctionPoints[i] = Complex.One;
            }
            // Set through the properties so both responses are computed once at construction.
            IIRBypassed = false;
            FIRBypassed = false;

            numbers = new bool[Parent.BeamParameters.BeamPreset.getDatasheet().NumberOfIIRFilters];
        }

        /// <summary>
        /// Stores the FIR bypass state and passes it on to every output of the beam just before
        /// this one in the list (Number - 1), wrapping the device calls in LED timer off/on
        /// messages when disableLEDs is true.
        /// </summary>
        public void setFIRBypassed(bool value, bool disableLEDs)
        {
            firBypassed = value;
            if (disableLEDs)
            {
                Message msg = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                Parent.BeamParameters.BeamPreset.getDevice().sendMessage(msg);
            }
            // Beam number 0 has no predecessor, so the propagation is skipped for it.
            if (Parent.BeamParameters.Beams != null && Parent.Number != 0 && Parent.BeamParameters.Beams[Parent.Number - 1].Outputs != null)
            {
                foreach (var item in Parent.BeamParameters.Beams[Parent.Number - 1].Outputs)
                {
                    item.Equalizer.setFIRBypassed(firBypassed, false, false);
                }
            }
            if (disableLEDs)
            {
                Message msgControlLEDTimerOn = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                Parent.BeamParameters.BeamPreset.getDevice().sendMessage(msgControlLEDTimerOn);
            }
            updateFirTransferFunctionPoints();
            OnPropertyChanged("FIRBypassed");
        }

        /// <summary>
        /// Stores the IIR bypass state and turns each channel filter behind every beam filter on or
        /// off; a filter stays active only when the group is not bypassed and its beam filter is
        /// activated.
        /// </summary>
        public void setIIRBypassed(bool value, bool disableLEDs)
        {
            iirBypassed = value;
            if (disableLEDs)
            {
                Message msg = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                Parent.BeamParameters.BeamPreset.getDevice().sendMessage(msg);
            }
            foreach (BeamFilter beamFilter in iirFilters)
            {
                foreach (Filter filter in beamFilter.Filters)
                {
                    filter.Parent.getChannel().Equalizer.SetFilterActivatedState(filter, !iirBypassed && beamFilter.Activated);
                }
            }
            if (disableLEDs)
            {
                Message msgControlLEDTimerOn = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                Parent.BeamParameters.BeamPreset.getDevice().sendMessage(msgControlLEDTimerOn);
            }
            updateIirTransferFunctionPoints();
            OnPropertyChanged("IIRBypassed");
        }

        /// <summary>
        /// Removes every channel filter created by this beam's filters, then empties both lists and
        /// frees all IIR slot numbers. With onlyReset, the FIR coefficients of every beam output
        /// are recomputed and sent.
        /// </summary>
        public void Reset(bool onlyReset)
        {
            foreach (var item in iirFilters)
            {
                foreach (var item2 in item.Filters)
                {
                    item2.Parent.getChannel().Equalizer.removeIIRFilter(item2);
                }
            }
            foreach (var item in firFilters)
            {
                foreach (var item2 in item.Filters)
                {
                    item2.Parent.getChannel().Equalizer.FIRFilters.Remove(item2);
                }
            }
            if (onlyReset)
            {
                foreach (var item in Parent.Outputs)
                {
                    item.Equalizer.calcFIRCoefficients();
                    item.Equalizer.sendFIRMessageTemp();
                    item.Equalizer.updateFirTransferFunctionPoints();
                }
            }
            // The lists are bound to the UI, so they are cleared on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(() => 
            {
                IIRFilters.Clear();
                FIRFilters.Clear();
                resetIIRNumbers();
                Array.Clear(numbers, 0, numbers.Length);
            });
            updateFirTransferFunctionPoints();
            updateIirTransferFunctionPoints();
            IsFIRPlotInconsistent = false;
        }

        /// <summary>
        /// Removes the beam filter from the list first and frees its slots, then takes its
        /// per-channel filters out of each channel's equalizer.
        /// </summary>
        public void removeIIRBeamFilter(BeamFilter beamFilter)
        {
            IIRFilters.Remove(beamFilter);
            freeIIRNumber(beamFilter);
            foreach (var item in beamFilter.Filters)
            {
                item.Parent.getChannel().Equalizer.removeIIRFilter(item);
            }
        }

        /// <summary>
        /// Claims the lowest free slot and marks it taken. Example: with slots [true, false, true]
        /// it returns 1. Throws when every slot is taken.
        /// </summary>
        public int getIIRBeamFilterNumber()
        {
            for (int i = 0; i < numbers.Length; i++)
            {
                if (!numbers[i])
                {
                    numbers[i] = true;
                    return i;
                }
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Same search as getIIRBeamFilterNumber but claims nothing; returns numbers.Length when
        /// all slots are taken.
        /// </summary>
        public int readIIRBeamFilterNumber()
        {
            for (int i = 0; i < numbers.Length; i++)
            {
                if (!numbers[i])
                {
                    return i;
                }
            }
            return numbers.Length;
        }

        public void resetIIRNumbers()
        {
            Application.Current.Dispatcher.Invoke(() => 
            {
                Array.Clear(numbers, 0, numbers.Length);
            });
        }

        /// <summary>
        /// Frees the slots of a beam filter. Bandpass and highpass filters take one slot per 12
        /// dB/octave of slope (24 dB → 2, 48 dB → 4); every other type takes one.
        /// </summary>
        public void freeIIRNumber(BeamFilter filter)
        {
            if (filter.Type == TemplateFilterEnum.Bandpass || filter.Type == TemplateFilterEnum.Highpass)
            {
                switch (filter.Slope)
                {
                    case SlopeEnum._24dbPerOctave:
                        numbers[filter.Number[0]] = false;
                        numbers[filter.Number[1]] = false;
                        break;
                    case SlopeEnum._36dbPerOctave:
                        numbers[filter.Number[0]] = false;
                        numbers[filter.Number[1]] = false;
                        numbers[filter.Number[2]] = false;
                        break;
                    case SlopeEnum._48dbPerOctave:
                        numbers[filter.Number[0]] = false;
                        numbers[filter.Number[1]] = false;
                        numbers[filter.Number[2]] = false;
                        numbers[filter.Number[3]] = false;
                        break;
                    case SlopeEnum._12dbPerOctave:
                    default:
                        numbers[filter.Number[0]] = false;
                        break;
                }
            }
            else
            {
                numbers[filter.Number[0]] = false;
            }
        }

        public bool hasUnusedIIRBeamFilter()
        {
            // Needs both a free slot and room under the datasheet's IIR filter count.
            return numbers.Any(b => b == false) && iirFilters.Count < Parent.BeamParameters.BeamPreset.getDatasheet().NumberOfIIRFilters;
        }

        public bool hasUnusedFIRBeamFilter()
        {
            return FIRFilters.Count < Parent.BeamParameters.BeamPreset.getDatasheet().NumberOfFIRFilters;
        }

        /// <summary>
        /// Bin i lies at FrequencyLowerBoundary * FrequencyResolution^i, a logarithmic grid; e.g.
        /// 20 Hz and ratio 1.1 give 22 Hz at i = 1. Each point is the product of the responses of
        /// the filters that are counted, or 1 when none are.
        /// </summary>
        public void updateIirTransferFunctionPoints()
        {
            for (int i = 0; i < Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.FrequencyBinCount; i++)
            {
                double frequency = Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.FrequencyLowerBoundary * 
                    Math.Pow(Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.FrequencyResolution, i);

                // Filters count when not bypassed and activated; protected filters count only in
                // admin mode, except bandpass and highpass, which always count.
                iirTransferFunctionPoints[i] = iirFilters.Where(
                    filter => !IIRBypassed).Where(
                    filter => filter.Activated).Where(
                    filter => Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.AdminMode || !filter.IsProtected || filter.Type == TemplateFilterEnum.Bandpass || filter.Type == TemplateFilterEnum.Highpass).Select(
                    filter => filter.transferFuncValue(frequency)).Aggregate(
                    new Complex(1,0), (x, y) => x * y);
            }
        }

        public void updateFirTransferFunctionPoints()
        {
            for (int i = 0; i < Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.FrequencyBinCount; i++)
            {
                double frequency = Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.FrequencyLowerBoundary *
                    Math.Pow(Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.FrequencyResolution, i);

                // As for IIR, but brick lowpass and brick highpass filters also always count even
                // when protected.
                firTransferFunctionPoints[i] = firFilters.Where(
                    filter => !FIRBypassed).Where(
                    filter => filter.Activated).Where(
                    filter => Parent.BeamParameters.BeamPreset.getDevice().mainViewModel.AdminMode || !filter.IsProtected || filter.Type == TemplateFilterEnum.Bandpass || filter.Type == TemplateFilterEnum.Highpass || filter.Type == TemplateFilterEnum.BrickLowpass || filter.Type == TemplateFilterEnum.BrickHighpass).Select(
                    filter => filter.transferFuncValue(frequency)).Aggregate(
                    new Complex(1,0), (x, y) => x * y);
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
            // Every property change also starts a plot refresh, but only when a preset is
            // selected.
            if (Parent.BeamParameters.BeamPreset.Parent.CurrentPreset != null)
            {
                Parent.BeamParameters.BeamPreset.Parent.updatePlotsAsync();
            }
        }

        /// <summary>
        /// Element order here (IIRBypassed, IIRFilters, FIRBypassed, FIRFilters) is what
        /// readFromDocument expects, but the reader accepts them in any order.
        /// </summary>
        public void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("BeamEqualizer");
            writer.WriteElementString("IIRBypassed", iirBypassed.ToString().ToLower());
            writer.WriteStartElement("IIRFilters");
            foreach (var item in iirFilters)
            {
                item.saveToFile(writer);
            }
            writer.WriteFullEndElement();
            writer.WriteElementString("FIRBypassed", firBypassed.ToString().ToLower());
            writer.WriteStartElement("FIRFilters");
            foreach (var item in firFilters)
            {
                item.saveToFile(writer);
            }
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Builds a new equalizer from XML. The reader may sit on the BeamEqualizer start tag or
        /// already inside it. Any unknown child element throws.
        /// </summary>
        public static BeamEqualizer readFromDocument(Beam beam, XmlReader reader)
        {
            var beamEqualizer = new BeamEqualizer(beam);
            reader.MoveToContent();
            if (reader.Name == "BeamEqualizer")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }
            while (reader.Name != "BeamEqualizer" && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    // Only version 1.1 is accepted; any other value aborts the load.
                    case "Version":
                        reader.Read(); //Wert lesen
                        if (reader.Value != "1.1")
                        {
                            throw new Exception(Resources.FileVersionDoesNotMatch);
                        }
                        reader.Read();
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;

                    case "IIRBypassed":
                        beamEqualizer.IIRBypassed = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;

                    case "IIRFilters":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        while (reader.Name == "BeamFilter")
                        {
                            BeamFilter beamFilter = consumeBeamFilter(reader, beamEqualizer, Filter.KindEnum.IIRFilter);
                            beamEqualizer.IIRFilters.Add(beamFilter);
                            reader.ReadEndElement();
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;

                    case "FIRBypassed":
                        beamEqualizer.FIRBypassed = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;

                    case "FIRFilters":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        while (reader.Name == "BeamFilter")
                        {
                            BeamFilter beamFilter = consumeBeamFilter(reader, beamEqualizer, Filter.KindEnum.FIRFilter);
                            beamEqualizer.FIRFilters.Add(beamFilter);
                            reader.ReadEndElement();
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;

                    // The coefficient values are read and thrown away, only to step past the
                    // element.
                    case "FirCoefficients":
                    case "Coefficients": //Kompatibilität mit laengeren, aelteren Versionen
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        for (int i = 0; reader.Name == "coeff"; i++)
                        {
                            reader.ReadElementContentAsDouble();
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;

                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
            return beamEqualizer;
        }

        private static BeamFilter consumeBeamFilter(XmlReader reader, BeamEqualizer beamEqualizer, Filter.KindEnum kind)
        {
            // An unknown or missing Type leaves the enum's default value, since the TryParse
            // result is not checked.
            Enum.TryParse<TemplateFilterEnum>(reader.GetAttribute("Type"), out var type);
            reader.ReadStartElement();
            reader.MoveToContent();
            // The beam filter gets its own throwaway equalizer on the same beam, so reading
            // creates no channel filters in this one.
            var equalizer = new BeamEqualizer(beamEqualizer.Parent);
            var beamFilter = new BeamFilter(kind, type, equalizer, false);

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "Activated":
                        beamFilter.Activated = reader.ReadElementContentAsBoolean();
                        break;
                    case "Frequency":
                        beamFilter.Frequency = reader.ReadElementContentAsInt();
                        break;
                    case "QualityFactor":
                        beamFilter.QualityFactor = reader.ReadElementContentAsDouble();
                        break;
                    case "Gain":
                        beamFilter.Gain = reader.ReadElementContentAsDouble();
                        break;
                    case "Slope":
                        beamFilter.Slope = (SlopeEnum)Enum.Parse(typeof(SlopeEnum), reader.ReadElementContentAsString());
                        // A slope steeper than 12 dB/octave shows characteristic and slope
                        // controls instead of gain and Q.
                        if (beamFilter.Slope != SlopeEnum._12dbPerOctave)
                        {
                            beamFilter.ShowCharacteristic = true;
                            beamFilter.ShowSlope = true;
                            beamFilter.ShowGain = false;
                            beamFilter.ShowQualityFactor = false;
                        }
                        break;
                    case "Characteristic":
                        beamFilter.Characteristic = (CharacteristicEnum)Enum.Parse(typeof(CharacteristicEnum), reader.ReadElementContentAsString());
                        break;
                    case "Protected":
                        beamFilter.IsProtected = reader.ReadElementContentAsBoolean();
                        break;
                    default:
                        reader.Skip();
                        break;
                }

                reader.MoveToContent();
            }

            if (beamFilter.Type == TemplateFilterEnum.Allpass || 
                beamFilter.Type == TemplateFilterEnum.Highpass || 
                beamFilter.Type == TemplateFilterEnum.Bandpass || 
                beamFilter.Type == TemplateFilterEnum.BrickHighpass || 
                beamFilter.Type == TemplateFilterEnum.BrickLowpass)
            {
                beamFilter.ShowGain = false;
            }
            return beamFilter;
        }

        /// <summary>
        /// Copies the filters read from a file into this equalizer, creating real channel filters
        /// (last constructor argument true). Device messages stay off during the copy and are
        /// turned back on only if they were on before.
        /// </summary>
        public void Load(BeamEqualizer readBeamEqualizer)
        {
            bool activatedSendMessages = Parent.BeamParameters.BeamPreset.Parent.SendMessagesActivated;
            Parent.BeamParameters.BeamPreset.Parent.SendMessagesActivated = false;

            readBeamEqualizer.Parent.BeamParameters.updateBeamSplitPoints();
            readBeamEqualizer.Parent.BeamParameters.updateBeamOutputs();

            Application.Current.Dispatcher.Invoke(() => 
            {
                iirFilters.Clear();
                firFilters.Clear();
            });
            foreach (var item in readBeamEqualizer.iirFilters)
            {
                var beamFilter = new BeamFilter(item.Kind, item.Type, this, true);
                beamFilter.Load(item);
                Application.Current.Dispatcher.Invoke(() => 
                {
                    iirFilters.Add(beamFilter);
                });
            }
            foreach (var item in readBeamEqualizer.firFilters)
            {
                var beamFilter = new BeamFilter(item.Kind, item.Type, this, true);
                beamFilter.Load(item);
                Application.Current.Dispatcher.Invoke(() => 
                {
                    firFilters.Add(beamFilter);
                });
            }

            if (activatedSendMessages)
            {
                Parent.BeamParameters.BeamPreset.Parent.SendMessagesActivated = true;
            }
            // Bypass is applied after the filters exist, so setIIRBypassed can reach their channel
            // filters.
            setIIRBypassed(readBeamEqualizer.iirBypassed, false);
            setFIRBypassed(readBeamEqualizer.firBypassed, false);
        }

        /// <summary>
        /// Same as Load but without creating channel filters and without turning off device
        /// messages; the lists are added to from the calling thread.
        /// </summary>
        public void LoadWithoutCreatingFilters(BeamEqualizer readBeamEqualizer)
        {
            Application.Current.Dispatcher.Invoke(() => 
            {
                iirFilters.Clear();
                firFilters.Clear();
            });
            foreach (var item in readBeamEqualizer.iirFilters)
            {
                var beamFilter = new BeamFilter(item.Kind, item.Type, this, false);
                beamFilter.Load(item);
                iirFilters.Add(beamFilter);
            }
            foreach (var item in readBeamEqualizer.firFilters)
            {
                var beamFilter = new BeamFilter(item.Kind, item.Type, this, false);
                beamFilter.Load(item);
                firFilters.Add(beamFilter);
            }
            setIIRBypassed(readBeamEqualizer.iirBypassed, false);
            setFIRBypassed(readBeamEqualizer.firBypassed, false);
        }
    }
}
