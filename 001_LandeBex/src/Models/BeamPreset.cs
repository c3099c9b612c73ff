using System;
using System.Linq;
using System.Xml;
using OxyPlot;
using MathNet.Numerics.IntegralTransforms;
using LandeBex.Enums;
using System.ComponentModel;
using System.Globalization;
using LandeBex.Misc;
using LandeBex.Utilities;
using MathNet.Numerics;
using LandeBex.Properties;
using System.Collections.ObjectModel;

namespace LandeBex.Models
{
    [Serializable]
    public class BeamPreset : Preset, INotifyPropertyChanged, IChannelParent, IWriteableToDocument
    {
        #region Fields and Properties

        private AudienceParameters audienceParameters;
        public AudienceParameters AudienceParameters
        {
            get { return audienceParameters; }
            set
            {
                this.audienceParameters = value;
                this.OnPropertyChanged("AudienceParameters");
                // Plots are refreshed only while sending is on, so a bulk reset or load can
                // replace the parameter blocks without a redraw for each one.
                if (this.GetSendMessagesActivated())
                    this.Parent.updatePlotsAsync();
            }
        }
        private MechanicalParameters mechanicalParameters;
        public MechanicalParameters MechanicalParameters
        {
            get { return mechanicalParameters; }
            set
            {
                this.mechanicalParameters = value;
                this.OnPropertyChanged("MechanicalParameters");
                if (this.GetSendMessagesActivated())
                    this.Parent.updatePlotsAsync();
            }
        }
        private BeamParameters beamParameters;
        public BeamParameters BeamParameters
        {
            get { return beamParameters; }
            set
            {
                this.beamParameters = value;
                this.OnPropertyChanged("BeamParameters");
                if (this.GetSendMessagesActivated())
                    this.Parent.updatePlotsAsync();
            }
        }
        public BeamDevice Parent { get { return parent as BeamDevice; } }
        private double[] angleDelays;
        private double[] openingAngleDelays;
        private double[] focusDelays;
        public double[] AngleDelays
        {
            get { return angleDelays; }
            set 
            { 
                this.angleDelays = value;
                this.OnPropertyChanged("AngleDelays");
                this.calcResultingDelays(); 
            }
        }
        public double[] OpeningAngleDelays
        {
            get { return openingAngleDelays; }
            set
            {
                this.openingAngleDelays = value;
                this.OnPropertyChanged("OpeningAngleDelays");
                this.calcResultingDelays();
            }
        }
        public double[] FocusDelays
        {
            get { return focusDelays; }
            set 
            { 
                this.focusDelays = value;
                this.OnPropertyChanged("FocusDelays");
                this.calcResultingDelays(); 
            }
        }
        /// <summary>
        /// Sums the three delay sets per output and shifts them so the smallest delay is exactly 0,
        /// because a negative delay cannot be applied. Example: sums of 0.3, 0.1 and 0.5 ms become
        /// 0.2, 0 and 0.4 ms. All three arrays must be at least as long as Outputs.
        /// </summary>
        private void calcResultingDelays()
        {
            // The LED timer message is switched off before the output delays change and back on
            // afterwards. Every Delay assignment can raise its own traffic, so the two must stay
            // paired around the loop.
            Message message = new Message(Message.MessageType.controlLEDTimer, new Object[] { false });
            this.parent.sendMessage(message);
            double[] resultingDelays = new double[this.Outputs.Count];
            double minDelay;
            for (int i = 0; i < this.Outputs.Count; i++)
            {
                resultingDelays[i] = this.angleDelays[i] + this.openingAngleDelays[i] + this.focusDelays[i];
            }
            // Subtracting the minimum moves the whole set only relative to itself. The spacing
            // between outputs, which is what steers the beam, stays the same.
            minDelay = resultingDelays.Min();
            for (int i = 0; i < this.Outputs.Count; i++)
            {
                this.Outputs[i].Delay = resultingDelays[i] - minDelay;
            }
            message = new Message(Message.MessageType.controlLEDTimer, new Object[] { true });
            this.parent.sendMessage(message);
        }
        /// <summary>
        /// Only level and equalizer changes redraw the output plot series; other output properties
        /// are ignored here.
        /// </summary>
        private void output_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Level":
                case "Equalizer":
                    this.parent.UpdateOutputPlotSeries();
                    break;
                default:
                    break;
            }
        }
        private double gainLoss;
        public double GainLoss
        {
            get { return gainLoss; }
            set 
            { 
                gainLoss = value;
                this.OnPropertyChanged("GainLoss");
            }
        }
        private double[] optimizationLevelMask;
        public double[] OptimizationLevelMask
        {
            get { return optimizationLevelMask; }
            set 
            { 
                optimizationLevelMask = value;
                this.OnPropertyChanged("OptimizationLevelMask");
            }
        }
        private bool[] phaseReversalMask;
        public bool[] PhaseReversalMask
        {
            get { return phaseReversalMask; }
            set 
            { 
                phaseReversalMask = value;
                this.OnPropertyChanged("PhaseReversalMask");
            }
        }
        #endregion
        #region Public Methods
        public BeamPreset(int number, String name, BeamDevice parent)
        {
            this.number = number;
            this.name = name;
            this.note = "";
            this.parent = parent;
            this.inputs = new ObservableCollection<Input>();
            for (int i = 1; i <= parent.NumberOfInputs; i++)
                this.inputs.Add(new Input(i, this));
            this.outputs = new ObservableCollection<Output>();
            for (int i = 1; i <= parent.NumberOfOutputs; i++)
                this.outputs.Add(new Output(i, this));
            this.audienceParameters = new AudienceParameters(this);
            this.mechanicalParameters = new MechanicalParameters(this);
            this.beamParameters = new BeamParameters(this, true);
            this.optimizationLevelMask = new double[this.parent.NumberOfOutputs];
            for (int i = 0; i < this.parent.NumberOfOutputs; i++)
                this.optimizationLevelMask[i] = 1;
            this.phaseReversalMask = new bool[this.parent.NumberOfOutputs];
            for (int i = 0; i < this.parent.NumberOfOutputs; i++)
                this.phaseReversalMask[i] = false;
            this.angleDelays = new double[this.outputs.Count];
            this.openingAngleDelays = new double[this.outputs.Count];
            this.focusDelays = new double[this.outputs.Count];
            this.RefreshModificationDate();
        }
        public BeamPreset(int number, BeamDevice parent, Boolean addSingleBeam)
        {
            this.number = number;
            this.name = "";
            this.note = "";
            this.parent = parent;
            this.inputs = new ObservableCollection<Input>();
            for (int i = 1; i <= parent.NumberOfInputs; i++)
                this.inputs.Add(new Input(i, this));
            this.outputs = new ObservableCollection<Output>();
            for (int i = 1; i <= parent.NumberOfOutputs; i++)
                this.outputs.Add(new Output(i, this));
            this.audienceParameters = new AudienceParameters(this);
            this.mechanicalParameters = new MechanicalParameters(this);
            this.beamParameters = new BeamParameters(this, addSingleBeam);
            this.optimizationLevelMask = new double[this.parent.NumberOfOutputs];
            for (int i = 0; i < this.parent.NumberOfOutputs; i++)
                this.optimizationLevelMask[i] = 1;
            this.phaseReversalMask = new bool[this.parent.NumberOfOutputs];
            for (int i = 0; i < this.parent.NumberOfOutputs; i++)
                this.phaseReversalMask[i] = false;
            this.angleDelays = new double[this.outputs.Count];
            this.openingAngleDelays = new double[this.outputs.Count];
            this.focusDelays = new double[this.outputs.Count];
            this.RefreshModificationDate();
        }
        /// <summary>
        /// The three parameter blocks and both masks are reset with sending turned off, so they
        /// send no messages and trigger no plot updates one by one. Sending is turned back on
        /// before the outputs are reset, so output resets can still send when sendMessages asks for
        /// it.
        /// </summary>
        public void Reset(Boolean sendMessages, Boolean refreshPlots)
        {
            Name = "Preset " + number.ToString();
            Note = "";
            RefreshModificationDate();
            foreach (Input input in inputs)
                input.Reset(sendMessages);
            // Sending is switched off through the device, so it applies to everything that checks
            // the device during this window.
            parent.SendMessagesActivated = false;
            audienceParameters.Reset();
            mechanicalParameters.Reset();
            beamParameters.Reset();
            for (int i = 0; i < this.parent.NumberOfOutputs; i++)
                this.optimizationLevelMask[i] = 1;
            for (int i = 0; i < this.parent.NumberOfOutputs; i++)
                this.phaseReversalMask[i] = false;
            parent.SendMessagesActivated = true;
            foreach (Output output in outputs)
                output.Reset(sendMessages);
            if (refreshPlots)
                Parent.updatePlots();
        }
        public Boolean GetAdminMode()
        {
            return this.parent.mainViewModel.AdminMode;
        }
        public ObservableCollection<Channel> GetNeighbourChannels(Channel channel)
        {
            if (channel is Input)
                return new ObservableCollection<Channel>(inputs);
            else
                return new ObservableCollection<Channel>(outputs);
        }

        public void updateTiltAngleDelays()
        {
            // Any exception is swallowed, so a failed calculation also leaves AngleDelays
            // unchanged.
            try
            {
                double[] angleDelays = new double[parent.DataSheet.NumberOfOutputs];
                Beam beam;
                int index;
                foreach (LandeBex.Models.Beam beam_iterator in this.beamParameters.Beams)
                {
                    beam = beam_iterator;
                    // A beam without outputs ends the method early. AngleDelays then keeps its
                    // previous value, and beams already handled in this call are discarded.
                    if (beam.Outputs == null)
                        return;
                    double beamAngle = Math.Abs(Misc.Angles.degreeToRadian(beam.Angle));
                    for (int i = 0; i < beam.Outputs.Count; i++)
                    {
                        // For a positive angle the beam's outputs are walked from the far end. The
                        // delay then grows toward the first output instead of the last, which
                        // mirrors the tilt direction.
                        if (beam.Angle > 0)
                            index = beam.Outputs[beam.Outputs.Count - i - 1].Number - 1;
                        else
                            index = beam.Outputs[i].Number - 1;
                        // Delay in ms between neighbours is sin(angle) * spacing / c, times the
                        // step i. Example: at 30°, 0.1 m spacing and c = 343 m/s, each step adds
                        // 0.5 * 0.1 / 343 * 1000 ≈ 0.146 ms.
                        angleDelays[index] = (Math.Sin(beamAngle) * ((BeamDataSheet)parent.DataSheet).SpeakerSpacing / NaturalConstants.SpeedOfSound) * i * 1E3;
                    }
                }
                this.AngleDelays = angleDelays;
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Focus delay for each symmetric pair of outputs, counted from the centre of the beam, is
        /// ((i + 0.5) * spacing)² / (2 * focusDistance * c) in ms. Outer speakers get a larger
        /// value. Example: 0.1 m spacing, 10 m focus and c = 343 m/s give 0.0025 / 6860 * 1000 ≈
        /// 0.00036 ms for the innermost pair.
        /// </summary>
        public void updateFocusDistanceDelays()
        {
            double[] focusDelays = new double[this.parent.DataSheet.NumberOfOutputs];
            int outputIndex1 = 0;
            int outputIndex2 = 0;
            double minFocusDelay;
            foreach (Beam beam in this.BeamParameters.Beams)
            {
                double focusDistance = beam.FocusDistance;
                // The integer halving means an odd SpeakerNumber leaves the middle output at 0.
                for (int i = 0; i < beam.SpeakerNumber / 2; i++)
                {
                    outputIndex1 = beam.Outputs[i].Number - 1;
                    outputIndex2 = beam.Outputs[beam.SpeakerNumber - i - 1].Number - 1;
                    focusDelays[outputIndex1] = Math.Pow((i + 0.5) * ((BeamDataSheet)parent.DataSheet).SpeakerSpacing, 2) / (2 * focusDistance * NaturalConstants.SpeedOfSound) * 1000;
                    focusDelays[outputIndex2] = focusDelays[outputIndex1];
                }
            }
            // Only NaN entries are set to 0. Positive infinity is checked for in the condition but
            // not replaced here.
            if (focusDelays.Contains(Double.PositiveInfinity) || focusDelays.Contains(Double.NaN))
                for (int i = 0; i < focusDelays.Length; i++)
                {
                    if (Double.IsNaN(focusDelays[i]))
                        focusDelays[i] = 0;
                }
            minFocusDelay = focusDelays.Min();
            for (int i = 0; i < focusDelays.Length; i++)
            {
                // The result is shifted against the minimum, so the smallest delay becomes 0. Abs
                // keeps every result non-negative.
                focusDelays[i] = Math.Abs(focusDelays[i] - minFocusDelay);
            }
            this.FocusDelays = focusDelays;
        }
        /// <summary>
        /// Places each beam's speakers on an arc whose radius makes the outer pair subtend half the
        /// opening angle. Radius = half-aperture / sin(angle / 2). Each pair gets twice its
        /// sagitta, maxRadius - sqrt(maxRadius² - x²), where x is the pair's distance from the
        /// centre.
        /// </summary>
        public void updateOpeningAngleDelays()
        {
            double[] openingAngleDelays = new double[this.parent.DataSheet.NumberOfOutputs];
            int outputIndex1 = 0;
            int outputIndex2 = 0;
            double minOpeningAngleDelay;
            foreach (Beam beam in this.BeamParameters.Beams)
            {
                // OpeningAngleDelay is halved before conversion because the formula works with the
                // half-angle on each side of the axis.
                double openingAngle = Math.Abs(Angles.degreeToRadian(beam.OpeningAngleDelay / 2));
                // An opening angle of 0 makes sin 0 = 0 and the radius infinite. The sagitta then
                // becomes NaN, which is set to 0 below.
                double maxRadius = ((beam.SpeakerNumber / 2 - 0.5) * ((BeamDataSheet)parent.DataSheet).SpeakerSpacing) / Math.Sin(openingAngle);
                for (int j = 0; j < beam.SpeakerNumber / 2; j++)
                {
                    outputIndex1 = beam.Outputs[j].Number - 1;
                    outputIndex2 = beam.Outputs[beam.SpeakerNumber - j - 1].Number - 1;
                    // Example: 8 speakers at 0.1 m and a 60° opening give maxRadius = 0.35 / 0.5 =
                    // 0.7. The outer pair (x = 0.35) gets (0.7 - sqrt(0.49 - 0.1225)) * 2 ≈ 0.19.
                    openingAngleDelays[outputIndex1] = (maxRadius - Math.Sqrt(Math.Pow(maxRadius, 2) - Math.Pow((beam.SpeakerNumber/2 - j - 0.5) * ((BeamDataSheet)parent.DataSheet).SpeakerSpacing, 2))) * 2;
                    openingAngleDelays[outputIndex2] = openingAngleDelays[outputIndex1];
                }
            }
            if (openingAngleDelays.Contains(Double.PositiveInfinity) || openingAngleDelays.Contains(Double.NaN))
                for (int i = 0; i < openingAngleDelays.Length; i++)
                {
                    if (Double.IsNaN(openingAngleDelays[i]))
                        openingAngleDelays[i] = 0;
                }
            minOpeningAngleDelay = openingAngleDelays.Min();
            for (int i = 0; i < openingAngleDelays.Length; i++)
                openingAngleDelays[i] = Math.Abs(openingAngleDelays[i] - minOpeningAngleDelay);
            this.OpeningAngleDelays = openingAngleDelays;
        }
        /// <summary>
        /// Builds one zero-phase FIR magnitude curve per output. At each frequency bin, only as
        /// many speakers stay active around a beam's centre as the opening angle allows. The curve
        /// is then turned into time-domain coefficients by an inverse cosine transform.
        /// </summary>
        public void updateOpeningAngleFilters()
        {
            // Bin k stands for k * SamplingRate / taps Hz. _tapOutput holds one magnitude per
            // output and per bin.
            double[] _freq = new double[parent.DataSheet.NumberOfFIRFilterTaps];
            double[] _taps0 = new double[parent.DataSheet.NumberOfFIRFilterTaps];
            double[] _taps1 = new double[parent.DataSheet.NumberOfFIRFilterTaps];
            double[] _taps2 = new double[parent.DataSheet.NumberOfFIRFilterTaps];
            double[] _taps3 = new double[parent.DataSheet.NumberOfFIRFilterTaps];
            double[,] _tapOutput = new double[parent.DataSheet.NumberOfOutputs, parent.DataSheet.NumberOfFIRFilterTaps];
            double[,] coefficients = new double[parent.DataSheet.NumberOfOutputs, parent.DataSheet.NumberOfFIRFilterTaps];
            double maxNum, maxNum2, maxNum3, maxNum4;
            int halfMax;
            // Only 1 to 4 beams are handled. With any other count, _tapOutput stays all zero and
            // every output gets all-zero coefficients.
            switch (this.beamParameters.Beams.Count)
            {
                case 1:
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        _freq[filterIndex] = filterIndex * parent.DataSheet.SamplingRate / parent.DataSheet.NumberOfFIRFilterTaps;
                        // Active speaker count = c / (spacing * f * asinh(θ)), where θ is half the
                        // opening angle in radians. Math.Log(x + sqrt(x² + 1)) is asinh(x), and
                        // |angle| * π / 360 is the half-angle. Only the single-beam case divides
                        // by 1.5 as well, so it uses fewer speakers at the same frequency than the
                        // multi-beam cases do.
                        maxNum = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[0].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[0].OpeningAngleFIR) * Math.PI / 360, 2) + 1)))/1.5;
                        // The count is clamped to the range 2 to SpeakerNumber. Bin 0 (f = 0)
                        // gives an infinite count, so it always uses the full beam.
                        if (maxNum > this.beamParameters.Beams[0].SpeakerNumber)
                            _taps0[filterIndex] = this.beamParameters.Beams[0].SpeakerNumber;
                        else if (maxNum < 2)
                            _taps0[filterIndex] = 2;
                        else
                            _taps0[filterIndex] = maxNum;
                    }
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        // Fills the beam from the centre outward, one symmetric pair at a time.
                        // Each pair gets 1 while more than 2 speakers remain. The pair where the
                        // count runs out shares the remainder, and all outer pairs get 0. Example:
                        // a count of 5.2 on 8 speakers gives 0, 0.6, 1, 1 | 1, 1, 0.6, 0.
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps0[filterIndex] > 2)
                            {
                                _tapOutput[i, filterIndex] = 1;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber - 1 - i, filterIndex] = 1;
                                _taps0[filterIndex] = _taps0[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[i, filterIndex] = _taps0[filterIndex] / 2;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber - 1 - i, filterIndex] = _taps0[filterIndex] / 2;
                                _taps0[filterIndex] = 0;
                            }
                        }
                    }
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        // Scales the column so the beam's values sum to 2. The total weight then
                        // stays constant across frequencies while fewer speakers are used. Half
                        // the column sum is the divisor.
                        maxNum = 0.5 * _tapOutput.GetColumn<double>(filterIndex).Sum();
                        for (int i = 0; i < this.beamParameters.Beams[0].SpeakerNumber; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                    }
                    // The 20 kHz bin is the reference. The centre speaker's value there is used to
                    // scale the whole curve, so that speaker sits at 1 at 20 kHz.
                    // Array.BinarySearch gives a non-negative index only when 20000 is exactly one
                    // of the bin frequencies.
                    halfMax = Array.BinarySearch<double>(_freq, 20000);
                    maxNum = _tapOutput[this.beamParameters.Beams[0].SpeakerNumber / 2, halfMax];
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        for (int j = 0; j < this.beamParameters.Beams[0].SpeakerNumber; j++)
                        {
                            _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum;
                            this.outputs[j].Equalizer.OpeningAngleMagnitude[filterIndex] = _tapOutput[j, filterIndex];
                        }
                    }
                    break;
                case 2:
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        _freq[filterIndex] = filterIndex * parent.DataSheet.SamplingRate / parent.DataSheet.NumberOfFIRFilterTaps;
                        maxNum = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[0].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[0].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));
                        maxNum2 = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[1].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[1].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));
                        if (maxNum > this.beamParameters.Beams[0].SpeakerNumber)
                            _taps0[filterIndex] = this.beamParameters.Beams[0].SpeakerNumber;
                        else if (maxNum < 2)
                            _taps0[filterIndex] = 2;
                        else
                            _taps0[filterIndex] = maxNum;
                        if (maxNum2 > this.beamParameters.Beams[1].SpeakerNumber)
                            _taps1[filterIndex] = this.beamParameters.Beams[1].SpeakerNumber;
                        else if (maxNum2 < 2)
                            _taps1[filterIndex] = 2;
                        else
                            _taps1[filterIndex] = maxNum2;
                    }
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        // Both beams are filled from their own centres outward in the same loop,
                        // which walks beam 0's half-length.
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps0[filterIndex] > 2)
                            {
                                _tapOutput[i, filterIndex] = 1;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber - 1 - i, filterIndex] = 1;
                                _taps0[filterIndex] = _taps0[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[i, filterIndex] = _taps0[filterIndex] / 2;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber - 1 - i, filterIndex] = _taps0[filterIndex] / 2;
                                _taps0[filterIndex] = 0;
                            }

                            if (_taps1[filterIndex] > 2)
                            {
                                // Beam 1's outputs are taken as the rows after beam 0's and up to
                                // the last output of the device.
                                _tapOutput[i + this.beamParameters.Beams[1].SpeakerNumber, filterIndex] = 1;
                                _tapOutput[parent.DataSheet.NumberOfOutputs - 1 - i, filterIndex] = 1;
                                _taps1[filterIndex] = _taps1[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[i + this.beamParameters.Beams[1].SpeakerNumber, filterIndex] = _taps1[filterIndex] / 2;
                                _tapOutput[parent.DataSheet.NumberOfOutputs - 1 - i, filterIndex] = _taps1[filterIndex] / 2;
                                _taps1[filterIndex] = 0;
                            }
                        }
                    }
                    // Each beam is normalised separately to a sum of 2, so one beam's width does
                    // not change the other's level.
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        double[] subArray1 = new double[this.beamParameters.Beams[0].SpeakerNumber];
                        double[] subArray2 = new double[this.beamParameters.Beams[1].SpeakerNumber];
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), 0, subArray1, 0, this.beamParameters.Beams[0].SpeakerNumber);
                        maxNum = 0.5 * subArray1.Sum();
                        for (int i = 0; i < this.beamParameters.Beams[0].SpeakerNumber; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), this.beamParameters.Beams[0].SpeakerNumber, subArray2, 0, this.beamParameters.Beams[1].SpeakerNumber);
                        maxNum = 0.5 * subArray2.Sum();
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber; i < parent.DataSheet.NumberOfOutputs; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                    }
                    halfMax = Array.BinarySearch<double>(_freq, 20000);
                    // Each beam gets its own reference: the value of its centre row at the 20 kHz
                    // bin.
                    maxNum = _tapOutput[this.beamParameters.Beams[0].SpeakerNumber / 2, halfMax];
                    maxNum2 = _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber / 2, halfMax];
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        for (int j = 0; j < parent.DataSheet.NumberOfOutputs; j++)
                        {
                            if (j < this.beamParameters.Beams[0].SpeakerNumber)
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum;
                            else
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum2;
                            // Each output takes the divisor of the beam its row falls in. Rows
                            // below beam 0's count belong to beam 0, and the rest belong to beam
                            // 1.
                            this.outputs[j].Equalizer.OpeningAngleMagnitude[filterIndex] = _tapOutput[j, filterIndex];
                        }
                    }
                    break;
                case 3:
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        _freq[filterIndex] = filterIndex * parent.DataSheet.SamplingRate / parent.DataSheet.NumberOfFIRFilterTaps;

                        maxNum = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[0].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[0].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));
                        maxNum2 = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[1].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[1].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));
                        maxNum3 = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[2].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[2].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));

                        if (maxNum > this.beamParameters.Beams[0].SpeakerNumber)
                            _taps0[filterIndex] = this.beamParameters.Beams[0].SpeakerNumber;
                        else if (maxNum < 2)
                            _taps0[filterIndex] = 2;
                        else
                            _taps0[filterIndex] = maxNum;

                        if (maxNum2 > this.beamParameters.Beams[1].SpeakerNumber)
                            _taps1[filterIndex] = this.beamParameters.Beams[1].SpeakerNumber;
                        else if (maxNum2 < 2)
                            _taps1[filterIndex] = 2;
                        else
                            _taps1[filterIndex] = maxNum2;

                        if (maxNum3 > this.beamParameters.Beams[2].SpeakerNumber)
                            _taps2[filterIndex] = this.beamParameters.Beams[2].SpeakerNumber;
                        else if (maxNum3 < 2)
                            _taps2[filterIndex] = 2;
                        else
                            _taps2[filterIndex] = maxNum3;
                    }
                    // Three beams sit in consecutive row blocks: beam 0 first, then beam 1, and
                    // beam 2 at the end of the output range.
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps0[filterIndex] > 2)
                            {
                                _tapOutput[i, filterIndex] = 1;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber - 1 - i, filterIndex] = 1;
                                _taps0[filterIndex] = _taps0[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[i, filterIndex] = _taps0[filterIndex] / 2;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber - 1 - i, filterIndex] = _taps0[filterIndex] / 2;
                                _taps0[filterIndex] = 0;
                            }
                        }
                        for (int i = this.beamParameters.Beams[1].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps1[filterIndex] > 2)
                            {
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + i, filterIndex] = 1;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber+this.beamParameters.Beams[1].SpeakerNumber - 1 - i, filterIndex] = 1;
                                _taps1[filterIndex] = _taps1[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + i, filterIndex] = _taps1[filterIndex] / 2;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber+this.beamParameters.Beams[1].SpeakerNumber - 1 - i, filterIndex] = _taps1[filterIndex] / 2;
                                _taps1[filterIndex] = 0;
                            }
                        }
                        for (int i = this.beamParameters.Beams[2].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps2[filterIndex] > 2)
                            {
                                _tapOutput[parent.DataSheet.NumberOfOutputs - this.beamParameters.Beams[2].SpeakerNumber + i, filterIndex] = 1;
                                _tapOutput[parent.DataSheet.NumberOfOutputs - 1 - i, filterIndex] = 1;
                                _taps2[filterIndex] = _taps2[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[parent.DataSheet.NumberOfOutputs - this.beamParameters.Beams[2].SpeakerNumber + i, filterIndex] = _taps2[filterIndex] / 2;
                                _tapOutput[parent.DataSheet.NumberOfOutputs - 1 - i, filterIndex] = _taps2[filterIndex] / 2;
                                _taps2[filterIndex] = 0;
                            }
                        }
                    }
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        double[] subArray1 = new double[this.beamParameters.Beams[0].SpeakerNumber];
                        double[] subArray2 = new double[this.beamParameters.Beams[1].SpeakerNumber];
                        double[] subArray3 = new double[this.beamParameters.Beams[2].SpeakerNumber];
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), 0, subArray1, 0, this.beamParameters.Beams[0].SpeakerNumber);
                        maxNum = 0.5 * subArray1.Sum();
                        for (int i = 0; i < this.beamParameters.Beams[0].SpeakerNumber; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), this.beamParameters.Beams[0].SpeakerNumber, subArray2, 0, this.beamParameters.Beams[1].SpeakerNumber);
                        maxNum = 0.5 * subArray2.Sum();
                        for (int i =  this.beamParameters.Beams[0].SpeakerNumber; i < this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber, subArray3, 0, this.beamParameters.Beams[2].SpeakerNumber);
                        maxNum = 0.5 * subArray3.Sum();
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber; i < parent.DataSheet.NumberOfOutputs; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                    }
                    halfMax = Array.BinarySearch<double>(_freq, 20000);
                    maxNum = _tapOutput[this.beamParameters.Beams[0].SpeakerNumber / 2, halfMax];
                    maxNum2 = _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber / 2, halfMax];
                    // The reference row for the last beam is counted back from NumberOfOutputs by
                    // half of that beam's size.
                    maxNum4 = _tapOutput[parent.DataSheet.NumberOfOutputs - this.beamParameters.Beams[2].SpeakerNumber / 2, halfMax];
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        for (int j = 0; j < parent.DataSheet.NumberOfOutputs; j++)
                        {
                            if (j < this.beamParameters.Beams[0].SpeakerNumber)
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum;
                            else if (j < this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber)
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum2;
                            else
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum4;
                            this.outputs[j].Equalizer.OpeningAngleMagnitude[filterIndex] = _tapOutput[j, filterIndex];
                        }
                    }
                    break;
                case 4:
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        _freq[filterIndex] = filterIndex * parent.DataSheet.SamplingRate / parent.DataSheet.NumberOfFIRFilterTaps;

                        maxNum = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[0].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[0].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));
                        maxNum2 = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[1].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[1].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));
                        maxNum3 = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[2].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[2].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));
                        maxNum4 = NaturalConstants.SpeedOfSound / ((parent.DataSheet as BeamDataSheet).SpeakerSpacing * _freq[filterIndex] * Math.Log(Math.Abs(this.beamParameters.Beams[3].OpeningAngleFIR) * Math.PI / 360 + Math.Sqrt(Math.Pow(Math.Abs(this.beamParameters.Beams[3].OpeningAngleFIR) * Math.PI / 360, 2) + 1)));

                        if (maxNum > this.beamParameters.Beams[0].SpeakerNumber)
                            _taps0[filterIndex] = this.beamParameters.Beams[0].SpeakerNumber;
                        else if (maxNum < 2)
                            _taps0[filterIndex] = 2;
                        else
                            _taps0[filterIndex] = maxNum;

                        if (maxNum2 > this.beamParameters.Beams[1].SpeakerNumber)
                            _taps1[filterIndex] = this.beamParameters.Beams[1].SpeakerNumber;
                        else if (maxNum2 < 2)
                            _taps1[filterIndex] = 2;
                        else
                            _taps1[filterIndex] = maxNum2;

                        if (maxNum3 > this.beamParameters.Beams[2].SpeakerNumber)
                            _taps2[filterIndex] = this.beamParameters.Beams[2].SpeakerNumber;
                        else if (maxNum3 < 2)
                            _taps2[filterIndex] = 2;
                        else
                            _taps2[filterIndex] = maxNum3;

                        if (maxNum4 > this.beamParameters.Beams[3].SpeakerNumber)
                            _taps3[filterIndex] = this.beamParameters.Beams[3].SpeakerNumber;
                        else if (maxNum4 < 2)
                            _taps3[filterIndex] = 2;
                        else
                            _taps3[filterIndex] = maxNum4;
                    }
                    // Four beams are laid out as consecutive row blocks in beam order, the same as
                    // with three.
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps0[filterIndex] > 2)
                            {
                                _tapOutput[i, filterIndex] = 1;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber - 1 - i, filterIndex] = 1;
                                _taps0[filterIndex] = _taps0[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[i, filterIndex] = _taps0[filterIndex] / 2;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber - 1 - i, filterIndex] = _taps0[filterIndex] / 2;
                                _taps0[filterIndex] = 0;
                            }
                        }
                        for (int i = this.beamParameters.Beams[1].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps1[filterIndex] > 2)
                            {
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + i, filterIndex] = 1;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber - 1 - i, filterIndex] = 1;
                                _taps1[filterIndex] = _taps1[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + i, filterIndex] = _taps1[filterIndex] / 2;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber - 1 - i, filterIndex] = _taps1[filterIndex] / 2;
                                _taps1[filterIndex] = 0;
                            }
                        }
                        for (int i = this.beamParameters.Beams[2].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps2[filterIndex] > 2)
                            {
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber + i, filterIndex] = 1;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber + this.beamParameters.Beams[2].SpeakerNumber - 1 - i, filterIndex] = 1;
                                _taps2[filterIndex] = _taps2[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber + i, filterIndex] = _taps2[filterIndex] / 2;
                                _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber + this.beamParameters.Beams[2].SpeakerNumber - 1 - i, filterIndex] = _taps2[filterIndex] / 2;
                                _taps2[filterIndex] = 0;
                            }
                        }
                        for (int i = this.beamParameters.Beams[3].SpeakerNumber / 2 - 1; i >= 0; i--)
                        {
                            if (_taps3[filterIndex] > 2)
                            {
                                _tapOutput[parent.DataSheet.NumberOfOutputs - this.beamParameters.Beams[3].SpeakerNumber + i, filterIndex] = 1;
                                _tapOutput[parent.DataSheet.NumberOfOutputs - 1 - i, filterIndex] = 1;
                                _taps3[filterIndex] = _taps3[filterIndex] - 2;
                            }
                            else
                            {
                                _tapOutput[parent.DataSheet.NumberOfOutputs - this.beamParameters.Beams[3].SpeakerNumber + i, filterIndex] = _taps3[filterIndex] / 2;
                                _tapOutput[parent.DataSheet.NumberOfOutputs - 1 - i, filterIndex] = _taps3[filterIndex] / 2;
                                _taps3[filterIndex] = 0;
                            }
                        }
                    }
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        double[] subArray1 = new double[this.beamParameters.Beams[0].SpeakerNumber];
                        double[] subArray2 = new double[this.beamParameters.Beams[1].SpeakerNumber];
                        double[] subArray3 = new double[this.beamParameters.Beams[2].SpeakerNumber];
                        double[] subArray4 = new double[this.beamParameters.Beams[3].SpeakerNumber];
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), 0, subArray1, 0, this.beamParameters.Beams[0].SpeakerNumber);
                        maxNum = 0.5 * subArray1.Sum();
                        for (int i = 0; i < this.beamParameters.Beams[0].SpeakerNumber; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), this.beamParameters.Beams[0].SpeakerNumber, subArray2, 0, this.beamParameters.Beams[1].SpeakerNumber);
                        maxNum = 0.5 * subArray2.Sum();
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber; i < this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber, subArray3, 0, this.beamParameters.Beams[2].SpeakerNumber);
                        maxNum = 0.5 * subArray3.Sum();
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber; i < parent.DataSheet.NumberOfOutputs; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                        Array.Copy(_tapOutput.GetColumn<double>(filterIndex).ToArray<double>(), this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber + this.beamParameters.Beams[2].SpeakerNumber, subArray4, 0, this.beamParameters.Beams[3].SpeakerNumber);
                        maxNum = 0.5 * subArray4.Sum();
                        for (int i = this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber + this.beamParameters.Beams[2].SpeakerNumber; i < parent.DataSheet.NumberOfOutputs; i++)
                        {
                            _tapOutput[i, filterIndex] = _tapOutput[i, filterIndex] / maxNum;
                        }
                    }
                    halfMax = Array.BinarySearch<double>(_freq, 20000);
                    maxNum = _tapOutput[this.beamParameters.Beams[0].SpeakerNumber / 2, halfMax];
                    maxNum2 = _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber / 2, halfMax];
                    maxNum3 = _tapOutput[this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber+this.beamParameters.Beams[2].SpeakerNumber / 2, halfMax];
                    maxNum4 = _tapOutput[parent.DataSheet.NumberOfOutputs - this.beamParameters.Beams[3].SpeakerNumber / 2, halfMax];
                    for (int filterIndex = 0; filterIndex < parent.DataSheet.NumberOfFIRFilterTaps; filterIndex++)
                    {
                        for (int j = 0; j < parent.DataSheet.NumberOfOutputs; j++)
                        {
                            if (j < this.beamParameters.Beams[0].SpeakerNumber)
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum;
                            else if (j < this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber)
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum2;
                            else if (j < this.beamParameters.Beams[0].SpeakerNumber + this.beamParameters.Beams[1].SpeakerNumber + this.beamParameters.Beams[2].SpeakerNumber)
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum3;
                            else
                                _tapOutput[j, filterIndex] = _tapOutput[j, filterIndex] / maxNum4;
                            this.outputs[j].Equalizer.OpeningAngleMagnitude[filterIndex] = _tapOutput[j, filterIndex];
                        }
                    }
                    break;
            }
            // Turns each output's magnitude curve into taps coefficients. The spectrum is treated
            // as real and even, so bin k above taps/2 reuses bin taps - k, and the inverse DFT
            // reduces to a cosine sum divided by taps. Example: with taps = 8, bins 5, 6 and 7
            // reuse bins 3, 2 and 1.
            int taps = this.parent.DataSheet.NumberOfFIRFilterTaps;
            Double f_s = Convert.ToDouble(this.parent.DataSheet.SamplingRate);
            for (int _outputIndex = 0; _outputIndex < this.parent.DataSheet.NumberOfOutputs; _outputIndex++)
            {
                int i = 0;
                // Coefficients are written from lag taps/2 down to lag 0, so lag 0 lands at index
                // taps/2, the middle of the filter. That placement gives a linear-phase response
                // with its peak in the centre.
                for (int isTheta = taps / 2; isTheta >= 0; isTheta--)
                {
                    double sum = 0;
                    for (int k = 0; k < taps; k++)
                    {
                        double num2 = 1.0;
                        if (k <= taps / 2)
                        {
                            num2 *= _tapOutput[_outputIndex, k];
                        }
                        else
                        {
                            num2 *= _tapOutput[_outputIndex, taps - k];
                        }
                        sum += num2 * Math.Cos((2 * Math.PI * Convert.ToDouble(k) * Convert.ToDouble(isTheta)) / Convert.ToDouble(taps));
                    }
                    coefficients[_outputIndex, i] = (1.0 / Convert.ToDouble(taps)) * (sum);
                    i++;
                }
                // Lags taps/2 - 1 down to 1 are mirrored after the centre. Together with the
                // taps/2 + 1 values above this fills exactly taps entries, and the filter stays
                // symmetric around index taps/2.
                for (int m = (taps / 2) - 1; m > 0; m--)
                {
                    double sum1 = coefficients[_outputIndex, m];
                    coefficients[_outputIndex, i] = sum1;
                    i++;
                }

                this.outputs[_outputIndex].Equalizer.OpeningAngleCoefficients = Enumerable.Range(0, coefficients.GetUpperBound(1) + 1).Select(s => coefficients[_outputIndex, s]).ToArray();
            }
        }
        /// <summary>
        /// Sets the level shading across each beam from a window function, then stores the
        /// array-wide power loss in GainLoss. The beams must cover outputs in order, because the
        /// mask is filled beam after beam.
        /// </summary>
        public void updateADOGains()
        {
            int globalIndex;

            if (this.Outputs.Count > 1)
            {
                double termEvaluation;
                int localIndex = 0;
                foreach (Beam beam in this.beamParameters.Beams)
                {
                    double[] window = new double[beam.SpeakerNumber];
                    switch (beamParameters.OptimizationType)
                    {
                        case OptimizationTypeEnum.Hann:
                            // The Hann window is built 2 points longer and its two end points are
                            // dropped. Otherwise the outer speakers would get weight 0 and fall
                            // silent.
                            Array.Copy(Window.Hann(beam.SpeakerNumber + 2), 1, window, 0, beam.SpeakerNumber);
                            break;
                        case OptimizationTypeEnum.Flattop:
                            window = Window.FlatTop(beam.SpeakerNumber);
                            break;
                        case OptimizationTypeEnum.Hamming:
                        default:
                            window = MathNet.Numerics.Window.Hamming(beam.SpeakerNumber);
                            break;
                    }
                    // Each window is scaled so its largest weight is 1, which makes the loudest
                    // speaker 0 dB.
                    normalizeValues(window);
                    Array.Copy(window, 0, optimizationLevelMask, localIndex, beam.SpeakerNumber);
                    localIndex += beam.SpeakerNumber;
                }
                // Strength sets a floor t on the linear weight: 0 means no shading (t = 1), and 6
                // means the full window (t = 0). Values outside 0 to 6 act like 0.
                switch (beamParameters.OptimizationStrength)
                {
                    case 0:
                        termEvaluation = 1;
                        break;
                    case 1:
                        termEvaluation = 0.9;
                        break;
                    case 2:
                        termEvaluation = 0.707;
                        break;
                    case 3:
                        termEvaluation = 0.5;
                        break;
                    case 4:
                        termEvaluation = 0.25;
                        break;
                    case 5:
                        termEvaluation = 0.125;
                        break;
                    case 6:
                        termEvaluation = 0;
                        break;
                    default:
                        termEvaluation = 1;
                        break;
                }
                for (int i = 0; i < this.parent.DataSheet.NumberOfOutputs; i++)
                {
                    if (beamParameters.OptimizationType == OptimizationTypeEnum.Flattop)
                    {
                        this.phaseReversalMask[i] = optimizationLevelMask[i] < 0;
                        // Flattop windows have negative lobes. Their sign goes into
                        // phaseReversalMask and only the magnitude is turned into dB. For this
                        // window type the strength setting is not applied.
                        this.optimizationLevelMask[i] = 20 * Math.Log10(Math.Abs(optimizationLevelMask[i]));
                    }
                    else
                    {
                        this.phaseReversalMask[i] = false;
                        // Level = 20 * log10(t + (1 - t) * |w|). Example: w = 0.5 at strength 3 (t
                        // = 0.5) gives 20 * log10(0.75) ≈ -2.5 dB. A weight of 0 at strength 6
                        // gives negative infinity.
                        this.optimizationLevelMask[i] = 20 * Math.Log10(termEvaluation + (1 - termEvaluation) * Math.Abs(optimizationLevelMask[i]));
                    }
                }
            }
            else
                optimizationLevelMask[0] = 0;

            globalIndex = 0;
            foreach (Beam beam in this.beamParameters.Beams)
            {
                // A beam without outputs ends the method. Levels of later beams and GainLoss are
                // then left unchanged.
                if (beam.Outputs == null)
                    return;
                foreach (Output output in beam.Outputs)
                {
                    // The output's level is the beam level plus its shading offset. globalIndex
                    // must follow the same beam order as the mask.
                    output.Level = beam.Level + optimizationLevelMask[globalIndex];
                    globalIndex++;
                }
            }
            // Mean linear power of the mask over all outputs. Example: masks of 0 and -3 dB give
            // (1 + 0.501) / 2 ≈ 0.75, so GainLoss ≈ -1.25 dB. The sum is 0 only when every entry
            // is negative infinity, and that case is reported as 0.
            double gainLoss = this.optimizationLevelMask.Select(level => Math.Pow(10, level/10)).Sum() / (double)this.parent.DataSheet.NumberOfOutputs;
            if (gainLoss == 0)
            {
                this.GainLoss = 0;
            }
            else
                this.GainLoss = 10 * Math.Log10(gainLoss);
        }
        /// <summary>
        /// Scales the values in place so the largest becomes 1. On an empty array, Max throws and
        /// the exception is swallowed, leaving the array as it is.
        /// </summary>
        public void normalizeValues(double[] values)
        {
            try
            {
                double maxValue = values.Max();
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = values[i] / maxValue;
                }
            }
            catch(Exception ex)
            { }
        }

        /// <summary>
        /// Takes name, note, inputs, the parameter blocks and the first output's limiter from
        /// preset. Inputs are matched by position, so preset needs at least as many inputs as this
        /// one.
        /// </summary>
        public void Load(BeamPreset preset, Boolean sendMessages)
        {
            Boolean isOutputPreset = false;
            this.Name = preset.name;
            this.Note = preset.note;
            int index = 0;
            foreach (Input i in inputs)
                i.Load(preset.inputs[index++], isOutputPreset, sendMessages);
            this.audienceParameters.Load(preset.audienceParameters);
            this.mechanicalParameters.Load(preset.mechanicalParameters);
            this.beamParameters.Load(preset.beamParameters, sendMessages);
            // Only the limiter of output 0 is kept per preset. Saving and loading use the same
            // single limiter.
            this.outputs[0].Limiter.Load(preset.outputs[0].Limiter, sendMessages);
        }
        #endregion
        #region IWriteableToDocument
        /// <summary>
        /// Element order must match what readFromDocument accepts. The date is written in de-DE
        /// format and parsed back with the same culture.
        /// </summary>
        public void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("Preset");
            writer.WriteElementString("DataSheetName", parent.DataSheet.DeviceType.ToString());
            writer.WriteElementString("Name", name.ToString());
            writer.WriteElementString("Note", note.ToString());
            writer.WriteElementString("ModificationDate", modificationDate.ToString(CultureInfo.CreateSpecificCulture("de-DE")));
            writer.WriteStartElement("Inputs");
            foreach (Input input in inputs)
                input.WriteToDocument(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("BeamControls");
            this.audienceParameters.writeToDocument(writer);
            this.mechanicalParameters.writeToDocument(writer);
            this.beamParameters.writeToDocument(writer);
            writer.WriteEndElement();
            this.outputs[0].Limiter.WriteToDocument(writer);
            writer.WriteEndElement(); //Preset
        }
        /// <summary>
        /// Starts from a preset without a default beam, because the beams come from the
        /// BeamControls element. Stops at a Preset name or at an end element, and consumes that end
        /// tag. Unknown elements throw.
        /// </summary>
        public static BeamPreset readFromDocument(int number, BeamDevice parent, XmlReader reader)
        {
            // Both constructors fill inputs and outputs from the device's counts and set both
            // masks to their neutral values (level 1, no phase reversal).
            BeamPreset preset = new BeamPreset(number, parent, false);
            reader.MoveToContent();
            if (reader.Name == "Preset")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }
            while (reader.Name != "Preset" && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "Version":
                        reader.Read();
                        // Only file version 1.1 is accepted.
                        if (reader.Value != "1.1")
                            throw new Exception(Resources.FileVersionDoesNotMatch);
                        reader.Read();
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "DataSheetName":
                        String devicetypeFromDoc = reader.ReadElementContentAsString();
                        String deviceType = parent.DataSheet.DeviceType;
                        String dante = " Dante";
                        // A trailing " Dante" is stripped from both names, so the Dante and plain
                        // variants of one device type accept each other's files.
                        if (devicetypeFromDoc.Substring(devicetypeFromDoc.Length - dante.Length, dante.Length) == dante)
                            devicetypeFromDoc = devicetypeFromDoc.Substring(0, devicetypeFromDoc.Length - dante.Length);
                        if (deviceType.Substring(deviceType.Length - dante.Length, dante.Length) == dante)
                            deviceType = deviceType.Substring(0, deviceType.Length - dante.Length);
                        if (!deviceType.Equals(devicetypeFromDoc))
                            throw new Exception(Resources.DeviceTypeDoesNotMatch);
                        reader.MoveToContent();
                        break;
                    case "Inputs":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        for (int i = 0; reader.Name == "Input"; i++)
                        {
                            preset.Inputs[i] = Input.readFromDocument(i + 1, preset, reader);
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                        reader.MoveToContent();
                        break;
                    case "ModificationDate":
                        preset.ModificationDate = DateTime.Parse(reader.ReadElementContentAsString(), CultureInfo.CreateSpecificCulture("de-DE"));
                        reader.MoveToContent();
                        break;
                    case "Name":
                        preset.Name = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    case "Note":
                        preset.Note = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    case "BeamControls":
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        // The three parameter blocks must appear in this order inside
                        // BeamControls.
                        preset.AudienceParameters = AudienceParameters.readFromDocument(preset, reader);
                        preset.MechanicalParameters = MechanicalParameters.readFromDocument(preset, reader);
                        preset.BeamParameters = BeamParameters.readFromDocument(preset, reader);
                        reader.ReadEndElement();
                        break;
                    case "Limiter":
                        preset.outputs[0].Limiter = Limiter.readFromDocument(preset.outputs[0], reader);
                        reader.MoveToContent();
                        break;
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
            return preset;
        }
        #endregion
        #region Interfacing
        /// <summary>
        /// FIR sector requests get this preset's number put in front of their parameters, so the
        /// device knows which preset they refer to. All other messages are passed on unchanged.
        /// </summary>
        public void sendMessage(Message message, Boolean waitForAnswer)
        {
            if (message.Type == Message.MessageType.requestFIRSector)
            {
                Object[] newParams = new Object[message.Parameters.Length + 1];
                newParams[0] = this.number;
                Array.Copy(message.Parameters, 0, newParams, 1, message.Parameters.Length);
                message.Parameters = newParams;
            }
            parent.sendMessage(message, waitForAnswer);
        }
        /// <summary>
        /// Messages sent through this overload always wait for an answer.
        /// </summary>
        public void sendMessage(Message message)
        {
            this.sendMessage(message, true);
        }
        public double getChannelLevel(int index, Channel channel, Boolean isSecondary)
        {
            if (channel is Input)
                return (isSecondary) ? parent.InputSecondaryLevels[index] : parent.InputPrimaryLevels[index];
            else
                return parent.OutputLevels[index];
        }
        public void setChannelLevel(int index, double value, Channel channel, Boolean isSecondary)
        {
            if (channel is Input)
            {
                if (isSecondary)
                    parent.InputSecondaryLevels[index] = value;
                else
                    parent.InputPrimaryLevels[index] = value;
            }
            else
                parent.OutputLevels[index] = value;
        }
        public ICommunicator getCommunicator()
        {
            return parent.Communicator;
        }
        public DataSheet getDatasheet()
        {
            return parent.DataSheet;
        }
        public void SetSendMessagesActivated(Boolean value)
        {
            this.parent.SendMessagesActivated = value;
        }
        public Boolean GetSendMessagesActivated()
        {
            return this.parent.SendMessagesActivated;
        }
        public Device getDevice()
        {
            return Parent;
        }

        #endregion
    }
}
