/*
 * Holds one channel's equalizer state. This includes a list of IIR filters, whose device slots are
 * tracked in a boolean table, and a list of FIR filters, whose responses are multiplied together
 * and turned into FIR taps. When taps or bypass flags change, calcFIRCoefficients rebuilds the
 * taps, sendFIRMessageTemp pushes them to the device in bursts, and the plotted transfer-function
 * points are refreshed, with PropertyChanged keeping bound views current. IIR bypass works by
 * writing unit biquads into device slots. WriteToDocument and readFromDocument persist the state,
 * and Load moves a read equalizer into a live one while message sending is switched off. Nearly
 * every datasheet, device and view-model value is reached through parent.Parent, so the channel
 * and its owner must exist before the constructor runs.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.ComponentModel;
using System.Xml;
using System.Linq;
using System.Xml.Schema;
using System.Dynamic;
using LandeBex.Enums;
using System.Threading.Tasks;
using System.Windows;
using DSPLib;
using LandeBex.Misc;

namespace LandeBex.Models
{
    /// <summary>
    /// The PropertyChanged event's backing field is marked NonSerialized, so subscribers are not
    /// carried along when an instance is serialized.
    /// </summary>
    [Serializable]
    public class Equalizer : IFilterParent, INotifyPropertyChanged, IWriteableToDocument
    {
        #region properties

        /// <summary>
        /// Set true by the FirType setter for any non-arbitrary type, and set false by the paths
        /// that recompute, load or request firCoefficients.
        /// </summary>
        private bool isFIRPlotInconsistent;
        public bool IsFIRPlotInconsistent
        {
            get
            {
                return isFIRPlotInconsistent;
            }
            set
            {
                isFIRPlotInconsistent = value;
                OnPropertyChanged("IsFIRPlotInconsistent");
            }
        }

        /// <summary>
        /// When true, calcFIRCoefficients multiplies the computed taps by a Hamming window.
        /// Changing it does not recompute the taps by itself.
        /// </summary>
        private bool isWindowActivated;
        public bool IsWindowActivated
        {
            get
            {
                return isWindowActivated;
            }
            set
            {
                this.isWindowActivated = value;
                this.OnPropertyChanged("IsWindowActivated");
            }
        }

        /// <summary>
        /// Only stored and reported here. Reset sets it back to false.
        /// </summary>
        private bool areCoefficientsShifted;
        public bool AreCoefficientsShifted
        {
            get
            {
                return areCoefficientsShifted;
            }
            set
            {
                areCoefficientsShifted = value;
                OnPropertyChanged("AreCoefficientsShifted");
            }
        }

        /// <summary>
        /// Only stored and reported here. Reset sets it back to false.
        /// </summary>
        private bool isPhaseUnwrapped;
        public bool IsPhaseUnwrapped
        {
            get
            {
                return isPhaseUnwrapped;
            }
            set
            {
                isPhaseUnwrapped = value;
                OnPropertyChanged("IsPhaseUnwrapped");
            }
        }

        /// <summary>
        /// One complex response value per frequency bin of the main view model. It starts at all
        /// ones, a flat response. updateFirTransferFunctionPoints either fills it in place or
        /// replaces it.
        /// </summary>
        private Complex[] firTransferFunctionPoints;
        public Complex[] FirTransferFunctionPoints
        {
            get
            {
                return this.firTransferFunctionPoints;
            }
            set
            {
                this.firTransferFunctionPoints = value;
                this.OnPropertyChanged("FirTransferFunctionPoints");
            }
        }

        /// <summary>
        /// One complex response value per view-model frequency bin, filled in place by
        /// updateIirTransferFunctionPoints and initialised to all ones.
        /// </summary>
        private Complex[] iirTransferFunctionPoints;
        public Complex[] IirTransferFunctionPoints
        {
            get
            {
                return this.iirTransferFunctionPoints;
            }
            set
            {
                this.iirTransferFunctionPoints = value;
                this.OnPropertyChanged("IirTransferFunctionPoints");
            }
        }

        /// <summary>
        /// Initialised to a single 1.0 at index taps/2. calcFIRCoefficients reads
        /// OpeningAngleMagnitude, not this array.
        /// </summary>
        private double[] openingAngleCoefficients;
        public double[] OpeningAngleCoefficients
        {
            get
            {
                return openingAngleCoefficients;
            }
            // Assigning forces linear-phase mode and un-bypasses the FIR, so calcFIRCoefficients
            // takes its filter-product path instead of copying protected taps or writing the
            // bypass impulse. The new taps are then sent and replotted.
            set
            {
                this.openingAngleCoefficients = value;
                // Writes the field directly, so the FirType setter's side effects do not run:
                // areCoefficientsProtected stays as it was and no notification is raised.
                firType = FIRTypeEnum.linphase;
                firBypassed = false;
                this.calcFIRCoefficients();
                this.sendFIRMessageTemp();
                this.updateFirTransferFunctionPoints();
                // Field write, so no IsFIRPlotInconsistent notification is raised here, unlike
                // assigning the property.
                this.isFIRPlotInconsistent = false;
                this.OnPropertyChanged("OpeningAngleCoefficients");
            }
        }

        /// <summary>
        /// Owning channel. Its Parent supplies the datasheet, the device, the communicator and
        /// message sending used throughout this class.
        /// </summary>
        private Channel parent;
        public Channel Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        /// <summary>
        /// One flag per IIR slot on the device, sized to the datasheet's NumberOfIIRFilters; true
        /// marks a slot as occupied. getIIRFilterNumber fills it, freeIIRNumber and ResetIIRNumbers
        /// clear it, and setIIRBypassed reads it to find the slots that need resetting.
        /// </summary>
        private bool[] numbers;

        /// <summary>
        /// Per-bin magnitude factor multiplied into the FIR frequency response in
        /// calcFIRCoefficients. Only indices 0 to taps/2 are read. It defaults to 1.0 everywhere,
        /// so by default it has no effect.
        /// </summary>
        private double[] openingAngleMagnitude;
        public double[] OpeningAngleMagnitude
        {
            get { return this.openingAngleMagnitude; }
            set {
                this.openingAngleMagnitude = value;
                this.OnPropertyChanged("OpeningAngleMagnitude");
            }
        }

        /// <summary>
        /// Text form of the taps, each value followed by a newline, rebuilt after recomputing,
        /// loading or requesting coefficients.
        /// </summary>
        private string firCoefficientsString;
        public string FirCoefficientsString
        {
            get { return this.firCoefficientsString; }
            set {
                this.firCoefficientsString = value;
                this.OnPropertyChanged("FirCoefficientsString");
            }
        }

        /// <summary>
        /// Taps sent to the device, one per datasheet FIR tap. The default is a unit impulse at
        /// index 0, the same pass-through taps the bypass path produces.
        /// </summary>
        private double[] firCoefficients;
        public double[] FirCoefficients
        {
            get {      
                return this.firCoefficients;
            }
            // Replaces the array reference, then sends and replots. Unlike calcFIRCoefficients,
            // this setter leaves FirCoefficientsString unchanged.
            set {
                this.firCoefficients = value;
                this.sendFIRMessageTemp();
                this.updateFirTransferFunctionPoints();
                this.isFIRPlotInconsistent = false;
                this.OnPropertyChanged("FirCoefficients");
            }
        }

        /// <summary>
        /// Taps the user supplied, kept apart from firCoefficients. calcFIRCoefficients copies them
        /// back whenever the coefficients are protected and the type is arbitrary.
        /// </summary>
        private double[] protectedFirCoefficients;
        public double[] ProtectedFirCoefficients
        {
            get { return this.protectedFirCoefficients; }
            // Stores the reference, then copies the values into the existing firCoefficients array
            // instead of sharing it. Array.Copy throws if the source is longer than
            // firCoefficients or null. Setting FirType to arbitrary also turns protection on
            // through that setter.
            set {
                this.protectedFirCoefficients = value;
                this.AreCoefficientsProtected = true;
                this.FirType = LandeBex.Enums.FIRTypeEnum.arbitrary;
                Array.Copy(protectedFirCoefficients, firCoefficients, protectedFirCoefficients.Length);
                this.sendFIRMessageTemp();
                this.updateFirTransferFunctionPoints();
                this.isFIRPlotInconsistent = false;
                this.OnPropertyChanged("ProtectedFirCoefficients");
            }
        }

        /// <summary>
        /// Arbitrary always turns protection on. Any other type turns protection off and flags the
        /// plot inconsistent without recomputing the taps; callers must call calcFIRCoefficients
        /// for that.
        /// </summary>
        private FIRTypeEnum firType;
        public FIRTypeEnum FirType
        {
            get { return this.firType; }
            set { 
                this.firType = value;
                if (this.firType == FIRTypeEnum.arbitrary)
                {
                    this.areCoefficientsProtected = true;
                }
                else
                {
                    this.areCoefficientsProtected = false;
                    this.IsFIRPlotInconsistent = true;
                }
                this.OnPropertyChanged("FirType");
            }
        }

        /// <summary>
        /// Plain string kept with the coefficients. It is "none" after construction and Reset, and
        /// it is only written to or read from a document together with the saved coefficients.
        /// </summary>
        private string coefficientPath;
        public string CoefficientPath
        {
            get { return this.coefficientPath; }
            set {
                this.coefficientPath = value;
                this.OnPropertyChanged("CoefficientPath");
            }
        }

        /// <summary>
        /// Cached from parent.Parent.getDevice() as the constructor's last step. setFIRBypassed and
        /// calcFIRTransferFunction use it.
        /// </summary>
        private readonly Device device;

        /// <summary>
        /// The ListChanged handler is attached in the constructor, so every change to the list
        /// replots the IIR response.
        /// </summary>
        private MyBindingList<Filter> iirFilters = new MyBindingList<Filter>();

        public MyBindingList<Filter> IIRFilters
        {
            get { return this.iirFilters; }
            // Moves the handler from the old list to the new one so only the current list triggers
            // replots. It then rebuilds the slot table from each filter's Number.
            set
            {
                this.iirFilters.ListChanged -= iirFilters_ListChanged;
                this.iirFilters = value;
                this.iirFilters.ListChanged += iirFilters_ListChanged;
                // Clears every slot flag before re-marking them, so slots held by filters of the
                // previous list are released.
                this.ResetIIRNumbers();
                foreach (Filter filter in this.iirFilters)
                {
                    //Crossover filters occupy one IIR number per 12 dB of slope
                    if (filter is Crossover)
                    {
                        {
                            // Worked case: a crossover with Number 3 at 36 dB per octave marks
                            // slots 3, 4 and 5. A Number close enough to the end of the table that
                            // a slot would fall past it throws IndexOutOfRangeException.
                            switch ((filter as Crossover).Slope)
                            {
                                case SlopeEnum._12dbPerOctave:
                                    this.numbers[filter.Number] = true;
                                    break;
                                case SlopeEnum._24dbPerOctave:
                                    this.numbers[filter.Number] = true;
                                    this.numbers[filter.Number + 1] = true;
                                    break;
                                case SlopeEnum._36dbPerOctave:
                                    this.numbers[filter.Number] = true;
                                    this.numbers[filter.Number + 1] = true;
                                    this.numbers[filter.Number + 2] = true;
                                    break;
                                case SlopeEnum._48dbPerOctave:
                                    this.numbers[filter.Number] = true;
                                    this.numbers[filter.Number + 1] = true;
                                    this.numbers[filter.Number + 2] = true;
                                    this.numbers[filter.Number + 3] = true;
                                    break;
                                // Slope values not listed mark no slot at all.
                                default: break;
                            }
                        }
                    }
                    else { this.numbers[filter.Number] = true; }
                }
                this.OnPropertyChanged("IIRFilters");
            }
        }

        /// <summary>
        /// FIR filter list. Its size is limited only by hasUnusedFIRFilter's list-count check, and
        /// changes to it raise a notification without recomputing the taps.
        /// </summary>
        private MyBindingList<Filter> firFilters = new MyBindingList<Filter>();

        public MyBindingList<Filter> FIRFilters
        {
            get { return this.firFilters; }
            set
            {
                // Moves the ListChanged handler to the new list, so only the current list raises
                // FIRFilters notifications.
                this.firFilters.ListChanged -= firFilters_ListChanged;
                this.firFilters = value;
                this.firFilters.ListChanged += firFilters_ListChanged;
                this.OnPropertyChanged("FIRFilters");
            }
        }

        private Boolean iirBypassed;
        public Boolean IIRBypassed
        {
            get { return this.iirBypassed; }
            // Only replots the IIR response; nothing is sent to the device. setIIRBypassed is the
            // path that rewrites device slots.
            set
            {
                this.iirBypassed = value;
                this.updateIirTransferFunctionPoints();
                OnPropertyChanged("IIRBypassed");
            }
        }

        private Boolean firBypassed;
        public Boolean FIRBypassed
        {
            get { return this.firBypassed; }
            // Recomputes the taps (bypass yields a unit impulse at index 0), sends them and
            // replots, with no LED timer messages.
            set
            {
                this.firBypassed = value;
                this.calcFIRCoefficients();
                this.sendFIRMessageTemp();
                this.updateFirTransferFunctionPoints();
                OnPropertyChanged("FIRBypassed");
            }
        }

        /// <summary>
        /// Same work as the FIRBypassed setter, but it can bracket the burst send with LED-timer
        /// off and on messages. The LED messages go to the cached device, while the taps go through
        /// parent.Parent.sendMessage.
        /// </summary>
        public void setFIRBypassed(bool value, bool disableLEDs, bool LEDsAlreadyDisabled)
        {
            this.firBypassed = value;
            this.calcFIRCoefficients();

            // The non-short-circuit & gives the same result as &&. LEDs are toggled only when
            // disableLEDs is true and LEDsAlreadyDisabled is false, so a caller that has already
            // disabled them avoids a nested off/on pair.
            if (!LEDsAlreadyDisabled & disableLEDs)
            {
                Message disableLEDsMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                device.sendMessage(disableLEDsMessage);
            }

            this.sendFIRMessageTemp();

            if (!LEDsAlreadyDisabled & disableLEDs)
            {
                Message enableLEDsMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]); 
                device.sendMessage(enableLEDsMessage);
            }

            this.updateFirTransferFunctionPoints();

            OnPropertyChanged("FIRBypassed");
        }

        /// <summary>
        /// Bypassing writes unit biquads into every slot from 0 to NumberOfIIRFilters-1.
        /// Un-bypassing makes each filter, or each sub-filter of a crossover, generate its own
        /// message, then resets only the slots marked free. Both branches can wrap the sends in
        /// LED-timer messages like setFIRBypassed.
        /// </summary>
        public void setIIRBypassed(bool value, bool disableLEDs, bool LEDsAlreadyDisabled)
        {
            this.iirBypassed = value;
            this.updateIirTransferFunctionPoints();

            // Reads the property right after the field is set, so it branches on value.
            if (this.IIRBypassed)
            {
                int numberOfIIRFilters = this.parent.Parent.getDatasheet().NumberOfIIRFilters;

                Message.MessageType messageType;
                // Only an Input channel gets the input refresh type; any other channel type is
                // treated as an output.
                if (this.parent is Input)
                {
                    messageType = Message.MessageType.refreshBiquadOfInput;
                }
                else
                {
                    messageType = Message.MessageType.refreshBiquadOfOutput;
                }

                if (!LEDsAlreadyDisabled & disableLEDs)
                {
                    Message disableLEDsMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                    parent.Parent.getDevice().sendMessage(disableLEDsMessage);
                }

                for (int i = 0; i < numberOfIIRFilters; i++)
                {
                    // Addresses the channel number and slot index, with five coefficients (1, 0,
                    // 0, 0, 0) as payload.
                    Message message = new Message(messageType, new object[] { this.parent.Number, i }, new object[] { 1.0, 0.0, 0.0, 0.0, 0.0 });
                    this.parent.Parent.sendMessage(message);
                }

                if (!LEDsAlreadyDisabled & disableLEDs)
                {
                    Message enableLEDsMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]);
                    parent.Parent.getDevice().sendMessage(enableLEDsMessage);
                }
            }
            else
            {
                if (!LEDsAlreadyDisabled & disableLEDs)
                {
                    Message disableLEDsMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                    parent.Parent.getDevice().sendMessage(disableLEDsMessage);
                }
                // Crossovers send through their sub-filters, consistent with a crossover holding
                // several slots.
                foreach (Filter filter in this.iirFilters)
                {
                    if (filter is Crossover)
                    {
                        foreach (Filter subfilter in (filter as Crossover).Filters)
                        {
                            subfilter.generateMessage();
                        }
                    }
                    else
                    {
                        filter.generateMessage();
                    }
                }

                int numberOfIIRFilters = this.parent.Parent.getDatasheet().NumberOfIIRFilters;

                Message.MessageType messageType;
                if (this.parent is Input)
                {
                    messageType = Message.MessageType.refreshBiquadOfInput;
                }
                else
                {
                    messageType = Message.MessageType.refreshBiquadOfOutput;
                }

                // Only the unused slots are reset to unit biquads, wherever the used ones lie.
                for (int i = 0; i < numberOfIIRFilters; i++)
                {
                    // Requires numbers to have at least NumberOfIIRFilters entries. The
                    // constructor sizes it that way, but Load replaces it with the read
                    // equalizer's array.
                    if (this.numbers[i])
                        continue;
                    Message message = new Message(messageType, new object[] { parent.Number, i }, new object[] { 1.0, 0.0, 0.0, 0.0, 0.0 });
                    this.parent.Parent.sendMessage(message);
                }
                if (!LEDsAlreadyDisabled & disableLEDs)
                {
                    Message enableLEDsMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]);
                    parent.Parent.getDevice().sendMessage(enableLEDsMessage);
                }
            }
            // Raised once, after all device messages for the chosen branch have been sent.
            OnPropertyChanged("IIRBypassed");
        }

        /// <summary>
        /// When true together with the arbitrary type, calcFIRCoefficients copies
        /// protectedFirCoefficients instead of computing from filters. WriteToDocument also saves
        /// the raw taps whenever this is true.
        /// </summary>
        private bool areCoefficientsProtected;
        public bool AreCoefficientsProtected
        {
            get { return this.areCoefficientsProtected; }
            set
            {
                this.areCoefficientsProtected = value;
                OnPropertyChanged("AreCoefficientsProtected");
            }
        }
        #endregion

        #region constructors and destructors

        /// <summary>
        /// Sizes every array from the datasheet and the view model's bin count. The starting state
        /// is FIR bypassed, no filters, pass-through taps and flat plots.
        /// </summary>
        public Equalizer(Channel parent)
        {
            this.parent = parent;
            int numberOfIIRFilters = this.parent.Parent.getDatasheet().NumberOfIIRFilters;
            int numberOfFIRFilterTaps = this.parent.Parent.getDatasheet().NumberOfFIRFilterTaps;

            this.numbers = new bool[numberOfIIRFilters];

            this.firCoefficients = new double[numberOfFIRFilterTaps];
            this.protectedFirCoefficients = new double[numberOfFIRFilterTaps];
            // Unit impulse at index 0, matching the taps calcFIRCoefficients produces for the
            // bypassed state.
            this.firCoefficients[0] = 1;
            this.firTransferFunctionPoints = new Complex[parent.Parent.getDevice().mainViewModel.FrequencyBinCount];
            for (int n = 0; n < this.firTransferFunctionPoints.Length; n++)
            {
                firTransferFunctionPoints[n] = 1;
            }

            this.iirTransferFunctionPoints = new Complex[parent.Parent.getDevice().mainViewModel.FrequencyBinCount];
            for (int n = 0; n < this.iirTransferFunctionPoints.Length; n++)
            {
                iirTransferFunctionPoints[n] = 1;
            }

            openingAngleMagnitude = new double[numberOfFIRFilterTaps];
            for (int n = 0; n < openingAngleMagnitude.Length; n++)
            {
                openingAngleMagnitude[n] = 1.0;
            }

            this.openingAngleCoefficients = new double[numberOfFIRFilterTaps];
            // Worked case: with 512 taps, index 256 holds 1.0 and every other entry is 0. A zero
            // tap count would make this index throw.
            this.openingAngleCoefficients[this.parent.Parent.getDatasheet().NumberOfFIRFilterTaps / 2] = 1.0;

            // Assigned as a field, so no recompute or device send happens during construction.
            this.firBypassed = true;
            this.iirFilters.ListChanged += iirFilters_ListChanged;
            this.firFilters.ListChanged += firFilters_ListChanged;
            // These setters raise PropertyChanged, but nothing can have subscribed yet.
            this.AreCoefficientsProtected = false;
            this.IsWindowActivated = false;

            this.coefficientPath = "none";
            // Assigned last, so nothing earlier in the constructor may rely on the device field.
            this.device = parent.Parent.getDevice();
        }

        #endregion

        #region iir filter management

        /// <summary>
        /// Returns the lowest free slot and marks it used, claiming exactly one slot per call. With
        /// numbers = [true, false, true] it returns 1 and sets numbers[1]. When every slot is taken
        /// it throws IndexOutOfRangeException, so callers can check hasUnusedIIRFilter first.
        /// </summary>
        public int getIIRFilterNumber()
        {
            for (int i = 0; i < this.numbers.Length; i++)
            {
                if (this.numbers[i] == false)
                {
                    this.numbers[i] = true;
                    return i;
                }
            }
            throw new IndexOutOfRangeException();
        }

        public void removeIIRFilter(Filter filter)
        {
            // Sets Activated to false and then passes the earlier value to
            // restoreActivatedProperty before the filter leaves the list.
            bool oldActivatedValue = filter.Activated; 
            filter.Activated = false;
            filter.restoreActivatedProperty(oldActivatedValue);
            // Removing raises ListChanged, which replots the IIR response without this filter.
            this.IIRFilters.Remove(filter);
            // Freed after removal using the filter's own Number values, so those must still refer
            // to the slots it held.
            this.freeIIRNumber(filter);
        }

        /// <summary>
        /// Switches message sending off, returns every setting to its default on the UI thread, and
        /// pushes bypass for both IIR and FIR only when sendMessages is true. With sendMessages
        /// false, sending stays switched off after the call.
        /// </summary>
        public void Reset(bool sendMessages)
        {
            bool sendMessagesCurrentlyActivated = this.parent.Parent.GetSendMessagesActivated();
            this.parent.Parent.SetSendMessagesActivated(false);
            // Dispatcher.Invoke runs the block synchronously on the UI thread, which owns the
            // bound lists. When the caller is already on that thread, the block runs inline.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.IIRFilters.Clear();
                // ResetIIRNumbers calls Dispatcher.Invoke again, which runs directly here because
                // the block is already on the UI thread.
                this.ResetIIRNumbers();
                this.AreCoefficientsProtected = false;
                // The FirType setter turns protection off and flags the plot inconsistent.
                this.FirType = FIRTypeEnum.linphase;
                this.IsPhaseUnwrapped = false;
                this.AreCoefficientsShifted = false;
                this.IsWindowActivated = false;
                this.FIRFilters.Clear();
                // The setter recomputes the taps to the unit impulse and sends them while sending
                // is switched off.
                this.FIRBypassed = true;

                // Clears the arrays in place, so references held elsewhere see the reset. Index 0
                // is then set back to 1 to restore the pass-through impulse.
                Array.Clear(this.FirCoefficients, 0, this.FirCoefficients.Length);
                Array.Clear(this.ProtectedFirCoefficients, 0, this.ProtectedFirCoefficients.Length);
                firCoefficients[0] = 1;
                for (int i = 0; i < this.openingAngleMagnitude.Length; i++)
                {
                    this.openingAngleMagnitude[i] = 1;
                }
                Array.Clear(this.openingAngleCoefficients, 0, this.openingAngleCoefficients.Length);
                // Restores the single 1.0 at the centre tap, as in the constructor.
                this.openingAngleCoefficients[this.parent.Parent.getDatasheet().NumberOfFIRFilterTaps / 2] = 1.0;
            }));
            if (sendMessages)
            {
                this.parent.Parent.SetSendMessagesActivated(true);
                // disableLEDs is false, so no LED-timer messages are sent. Both calls push
                // pass-through settings to the device.
                this.setIIRBypassed(true, false, true);
                this.setFIRBypassed(true, false, true);
            }
            // Field write, so no CoefficientPath notification is raised.
            this.coefficientPath = "none";
        }

        public void SetFilterActivatedState(Filter filter, bool isActivated)
        {
            filter.Activated = isActivated;
        }

        /// <summary>
        /// A crossover with sub-filters frees each sub-filter's slot; for example, sub-filters
        /// numbered 4 and 5 clear numbers[4] and numbers[5]. A crossover with an empty sub-filter
        /// list, or any other filter, frees only its own Number.
        /// </summary>
        public void freeIIRNumber(Filter filter)
        {
            Crossover crossover = filter as Crossover;

            if ((crossover != null) && ((crossover).Filters.Count != 0))
            {
                foreach (Filter subfilter in crossover.Filters)
                {
                    this.numbers[subfilter.Number] = false;
                }
            }
            else
            {
                this.numbers[filter.Number] = false;
            }
        }

        /// <summary>
        /// Clears the slot table synchronously on the UI thread.
        /// </summary>
        public void ResetIIRNumbers()
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                Array.Clear(this.numbers, 0, this.numbers.Length);
            }));
        }

        /// <summary>
        /// Needs both a free slot and a list count below the datasheet maximum. With 10 slots and
        /// one 48 dB crossover holding 4 of them, the count is 1 and 6 slots are free, so it
        /// returns true.
        /// </summary>
        public Boolean hasUnusedIIRFilter()
        {
            return this.numbers.Any(b => !b) && this.iirFilters.Count < this.getChannel().Parent.getDatasheet().NumberOfIIRFilters;
        }

        /// <summary>
        /// Counts occupied slots, not list entries; a crossover can count for several.
        /// </summary>
        public int numberOfUsedIIRFilters()
        {
            return this.numbers.Count(b => b);
        }

        /// <summary>
        /// Counts free slots in the table.
        /// </summary>
        public int numberOfUnusedIIRFilters()
        {
            return this.numbers.Count(b => !b);
        }

        #endregion

        #region fir filter management

        /// <summary>
        /// Compares only the list count with the datasheet's NumberOfFIRFilters; FIR filters hold
        /// no slots.
        /// </summary>
        public Boolean hasUnusedFIRFilter() 
        {
            return (this.FIRFilters.Count < this.parent.Parent.getDatasheet().NumberOfFIRFilters);
        }

        /// <summary>
        /// Evaluates the current taps at log-spaced frequencies and multiplies each value by a
        /// delay term. The frequency starts at the lower boundary and is multiplied by the
        /// resolution until it passes the upper boundary. For example, lower 20, resolution 2 and
        /// upper 160 give 20, 40, 80 and 160, filling four entries. The loop must not produce more
        /// points than FrequencyBinCount.
        /// </summary>
        public Complex[] calcFIRTransferFunction()
        {
            Complex[] result = new Complex[parent.Parent.getDevice().mainViewModel.FrequencyBinCount];

            // Each frequency is divided by this rate, so calcFIRTransferFunctionValue receives
            // cycles per sample.
            double ActualSamplingRate = Convert.ToDouble(this.parent.Parent.getDatasheet().SamplingRate);

            Complex timeShift;
            int index = 0;
            for (double frequency = this.device.mainViewModel.FrequencyLowerBoundary;
                frequency <= this.device.mainViewModel.FrequencyUpperBoundary;
                frequency *= this.device.mainViewModel.FrequencyResolution)
            {
                // A unit-magnitude rotation of -2π·f·deltaTau radians, which amounts to a pure
                // delay of deltaTau seconds at frequency f.
                timeShift = Complex.FromPolarCoordinates(1.0, (-2.0) * Math.PI * frequency * parent.Parent.getDevice().deltaTau);
                result[index] = this.calcFIRTransferFunctionValue((frequency / ActualSamplingRate),FirCoefficients) * timeShift;
                index++;
            }

            return result;
        }

        /// <summary>
        /// Computes an inverse DFT of transferFunction for each time bin in parallel, then rotates
        /// the result by half its length. The DFT size is transferFunction.Length, so callers pass
        /// tapCount equal to it. Each parallel iteration writes only its own index.
        /// </summary>
        public double[] calcImpulseResponse(Complex[] transferFunction, int tapCount)
        {
            double[] impulseResponse = new double[tapCount];
            Parallel.For(0, tapCount, (n) =>
            {
                impulseResponse[n] = this.calcImpulseResponseValue(n, transferFunction);
            });

            double[] shiftedImpulseResponse = new double[tapCount];
            Parallel.For(0, tapCount, (n) =>
            {
                // Circular rotation by tapCount/2. With tapCount 8, result[0] is sample 4,
                // result[3] is sample 7 and result[4] is sample 0, so time zero moves to the
                // middle.
                shiftedImpulseResponse[n] = impulseResponse[(n < tapCount / 2) ? (n + tapCount / 2) : (n - tapCount / 2)];
            });
            return shiftedImpulseResponse;
        }

        #endregion

        #region events

        /// <summary>
        /// Every add, remove or item change replots the IIR response and notifies bound views.
        /// </summary>
        void iirFilters_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.updateIirTransferFunctionPoints();
            this.OnPropertyChanged("IIRFilters");
        }

        /// <summary>
        /// Only notifies. The FIR taps are not recomputed here, so callers must call
        /// calcFIRCoefficients after editing the list.
        /// </summary>
        void firFilters_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.OnPropertyChanged("FIRFilters");
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region method
        /// <summary>
        /// Moves the read equalizer's filter objects into this one and re-parents them, then adopts
        /// its slot table and FIR type. It then either takes its saved taps or recomputes them, and
        /// finally applies its bypass flags, which sends the state to the device when sending is
        /// enabled.
        /// </summary>
        public void Load(Equalizer readEqualizer, bool sendMessages)
        {
            bool sendMessagesCurrentlyActivated = this.parent.Parent.GetSendMessagesActivated();
            this.parent.Parent.SetSendMessagesActivated(false);
            // Always false here, so neither bypass call sends LED-timer messages.
            bool disableLEDs = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Clearing and each Add raise ListChanged; for IIR that replots once per added
                    // filter.
                    this.FIRFilters.Clear();
                    foreach (Filter filter in readEqualizer.firFilters)
                    {
                        filter.Parent = this;
                        FIRFilters.Add(filter);
                    }

                    this.IIRFilters.Clear();
                    foreach (Filter filter in readEqualizer.iirFilters)
                    {
                        filter.Parent = this;
                        IIRFilters.Add(filter);
                    }

                }));
            // Shares the read equalizer's array rather than copying it. Adding filters above does
            // not change the slot table, so slot occupancy comes entirely from this array.
            this.numbers = readEqualizer.numbers;
            this.firType = readEqualizer.firType;
            this.areCoefficientsProtected = readEqualizer.AreCoefficientsProtected;
            if ((firType == FIRTypeEnum.arbitrary) || areCoefficientsProtected)
            {
                // Passes the read taps to the ProtectedFirCoefficients setter, which copies them
                // into firCoefficients and sends them while sending is still switched off.
                this.ProtectedFirCoefficients = readEqualizer.firCoefficients;
                this.FirCoefficientsString = string.Join(string.Empty,
                        firCoefficients.Select(coeff => Convert.ToString(coeff) + "\n")
                );
                this.CoefficientPath = readEqualizer.coefficientPath;
                this.IsFIRPlotInconsistent = false;
            }
            else
            {
                // Uses this equalizer's current firBypassed, not the read one. setFIRBypassed
                // below recomputes with the read value.
                this.calcFIRCoefficients();
            }
            this.updateFirTransferFunctionPoints();
            // With sendMessages false, sending stays off, yet the bypass calls below still run and
            // replot.
            if (sendMessages)
            {
                this.parent.Parent.SetSendMessagesActivated(true);
            }
            // IIR first, then FIR. The FIR call recomputes the taps under the read bypass flag and
            // sends them.
            this.setIIRBypassed(readEqualizer.iirBypassed, disableLEDs, true);
            this.setFIRBypassed(readEqualizer.firBypassed, disableLEDs, true);
        }

        /// <summary>
        /// Calculates the FIR coefficients of this equalizer from all
        /// activated FIR filters and the opening angle magnitude.
        /// </summary>
        public void calcFIRCoefficients()
        {
            // Read from the datasheet on each call, so the tap count and rate always match the
            // current device.
            int numberOfFIRFilterTaps =
                    this.parent.Parent.getDatasheet().NumberOfFIRFilterTaps;
            double actualSamplingRate =
                    Convert.ToDouble(this.parent.Parent.getDatasheet().SamplingRate);
            // Calculate FIR transfer function points
            if (!FIRBypassed)
            {
                // Protected taps are restored only when both conditions hold. A protected
                // linear-phase equalizer still computes its taps from the filters.
                if (AreCoefficientsProtected && FirType == FIRTypeEnum.arbitrary)
                {
                    Array.Copy(protectedFirCoefficients, firCoefficients, numberOfFIRFilterTaps);
                }
                else
                {
                    // Builds a frequency response on an evenly spaced grid of taps bins. With 8
                    // taps at 48000 Hz, bins 0 to 4 sit at 0, 6000, 12000, 18000 and 24000 Hz, and
                    // bins 5 to 7 are conjugates of bins 3, 2 and 1.
                    Complex[] points = new Complex[numberOfFIRFilterTaps];
                    for (int n = 0; n < numberOfFIRFilterTaps; n++)
                    {
                        if (n <= numberOfFIRFilterTaps / 2)
                        {
                            double frequency = (actualSamplingRate / numberOfFIRFilterTaps) * n;
                            // The product of the activated FIR filters' responses, seeded with 1,
                            // so an empty list gives just the magnitude factor. The FIRBypassed
                            // test is always true inside this branch.
                            points[n] = (from filter
                                            in this.firFilters
                                        where !this.FIRBypassed // Only activated filters
                                        where filter.Activated
                                        select filter.transferFuncValue(frequency))
                                    .Aggregate(new Complex(1.0, 0.0), (x, y) => { return x * y; })
                                * OpeningAngleMagnitude[n];
                        }
                        else
                        {
                            // Fills the upper half of the spectrum with the complex conjugate of the
                            // mirrored lower half so the inverse transform yields real taps.
                            points[n] = Complex.Conjugate(points[numberOfFIRFilterTaps - n]);
                        }
                    }
                    // Replaces the array reference, so arrays previously taken from
                    // FirCoefficients no longer follow later changes.
                    firCoefficients = this.calcImpulseResponse(points, numberOfFIRFilterTaps);

                    if (IsWindowActivated)
                    {
                        // A Hamming window from DSPLib of the same length, applied element by
                        // element in parallel.
                        double[] windowCoefficients = DSP.Window.Coefficients(
                            DSP.Window.Type.Hamming,
                            Convert.ToUInt32(numberOfFIRFilterTaps));
                        Parallel.For(0, numberOfFIRFilterTaps, i =>
                        {
                            firCoefficients[i] = firCoefficients[i] * windowCoefficients[i];
                        });
                    }
                }
            }
            else
            {
                // Writes a unit impulse at index 0 in place, which is pass-through taps.
                firCoefficients[0] = 1.0;
                for (int i = 1; i < numberOfFIRFilterTaps; i++)
                {
                    firCoefficients[i] = 0.0;
                }
            }
            // Formatted with Convert.ToString under the current culture, one value per line.
            this.FirCoefficientsString = string.Join(string.Empty,
                        firCoefficients.Select(coeff => Convert.ToString(coeff) + "\n")
            );
            this.IsFIRPlotInconsistent = false;
        }

        /// <summary>
        /// Sends the FirCoefficients of the parent channel to the device.
        /// </summary>
        public void sendFIRMessage(int presetNumber, Boolean isFactoryPreset)
        {
            // A factory preset switches sending on and leaves it on after the call.
            if (isFactoryPreset)
            {
                this.parent.Parent.SetSendMessagesActivated(true); // also allow sending in case of admin mode
            }
            double[] firBurst;
            int messageNumber = 0;
            // The burst count is the tap count divided by the burst size; for example, 512 taps at
            // 64 per burst give 8 bursts.
            for (int i = 0;
                 i < this.firCoefficients.Length / this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst;
                 i++)
            {
                firBurst = new double[this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst];

                // Bursts are taken from the end of the array backwards. With 512 taps and 64 per
                // burst, burst 0 copies indices 448 to 511 and burst 7 copies 0 to 63.
                Array.Copy(this.firCoefficients, this.firCoefficients.Length - ((i + 1) * this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst)
                                                   , firBurst, 0, this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst);

                // Addresses the preset, channel number, burst index, factory flag and channel
                // object, with the taps boxed as objects for the payload.
                Message message = new Message(
                    Message.MessageType.changeFIR,
                    new object[] {
                        presetNumber,
                        this.parent.Number,
                        messageNumber,
                        isFactoryPreset,
                        this.parent },
                    firBurst.Cast<object>().ToArray());
                this.parent.Parent.sendMessage(message);

                messageNumber++;
            }
        }

        /// <summary>
        /// Same burst order and payload as the overload above, but sent through the given device,
        /// and it never changes whether sending is activated.
        /// </summary>
        public void sendFIRMessage(int presetNumber, bool isFactoryPreset, Device device)
        {
            double[] firBurst;
            int messageNumber = 0;
            for (int i = 0;
                 i < this.firCoefficients.Length / this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst;
                 i++)
            {
                firBurst = new double[this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst];

                Array.Copy(this.firCoefficients, this.firCoefficients.Length - ((i + 1) * this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst)
                                                   , firBurst, 0, this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst);

                Message message = new Message(
                    Message.MessageType.changeFIR,
                    new object[] {
                        presetNumber,
                        this.parent.Number,
                        messageNumber,
                        isFactoryPreset,
                        this.parent },
                    firBurst.Cast<object>().ToArray());
                device.sendMessage(message);

                messageNumber++;
            }
        }

        /// <summary>
        /// Sends the FirCoefficients to the device (temporary, lost on power down).
        /// </summary>
        public void sendFIRMessageTemp()
        {
            Message message;
            double[] firBurst;
            int messageNumber = 0;
            for (int i = 0;
                 i < this.firCoefficients.Length / this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst;
                 i++)
            {
                firBurst = new double[this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst];

                Array.Copy(this.firCoefficients, this.firCoefficients.Length - ((i + 1) * this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst)
                                                    , firBurst, 0, this.parent.Parent.getDatasheet().NumberOfPartialFIRFilterTapsPerWriteBurst);

                message = new Message(
                        Message.MessageType.changeFIRTemp, 
                        new object[] {
                            this.parent.Number,
                            messageNumber,
                            this.parent },
                        firBurst.Cast<object>().ToArray());
                this.parent.Parent.sendMessage(message);

                messageNumber++;
            }
        }

        public void RequestFirCoefficients()
        {
            int numberOfFIRFilterTaps =
                    this.parent.Parent.getDatasheet().NumberOfFIRFilterTaps;
            // Four bytes per tap split into 256-byte sectors, rounded up. For example, 512 taps
            // need 2048 bytes, which is 8 sectors.
            int numberOfSectors = Convert.ToInt32(
                    Math.Ceiling(Convert.ToDouble(numberOfFIRFilterTaps * 4.0
                        / 256.0)));
            ICommunicator communicator = this.parent.Parent.getCommunicator();
            int remainingByteNumber = numberOfFIRFilterTaps * 4;
            string allStrings = "";
            byte[] message = new byte[256 * numberOfSectors]; // Max. string length is 256 chars
            byte[] partialMessage;
            for (int i = 0; i < numberOfSectors; i++)
            {
                Message messageObject = new Message(
                    Message.MessageType.requestFIRSector,
                    new object[] {
                        this.parent.Number,
                        i,
                        this.parent },
                    new object[0]);
                // The request is sent and the reply is read synchronously from the communicator
                // before the next sector is requested, so the replies arrive in sector order.
                this.parent.Parent.sendMessage(messageObject, false);
                string temp = null;
                if(communicator != null)
                temp = communicator.Receive();
                int stringLength = temp.Length;
                allStrings = allStrings + temp;
                // The reply is split on the parentheses: the text before '(' is the channel, the
                // text inside holds metadata separated by ';', and the text after ')' holds the
                // data, of which only the first ';' field is used.
                string[] splitString = temp.Split(new Char[] { '(', ')' });
                int channelNumber = Convert.ToInt32(splitString[0]);
                string temp0 = splitString[1];
                string temp1 = splitString[2];
                string[] metadata = temp0.Split(new Char[] { ';' });
                string[] realData = temp1.Split(new Char[] { ';' });
                string tempString = realData[0];
                int sectorLength = Convert.ToInt32(metadata[0]);
                // Spaces in the data field become '0' before the conversion to bytes. Each reply
                // must yield at least 256 bytes, because all 256 are copied.
                partialMessage = Misc.TypeConvertions.StringToByteArrayFastest(tempString.Replace(' ', '0'));
                for (int j = 0; j < 256; j++)
                {
                    // Sectors are stored in reverse. With 8 sectors, reply 0 fills bytes 1792 to
                    // 2047 and reply 7 fills bytes 0 to 255.
                    message[((numberOfSectors - i - 1) * 256) + j] = partialMessage[j];
                }
            }
            // Keeps only the bytes that belong to taps and drops any padding from the last sector.
            byte[] message2 = new byte[remainingByteNumber];
            Array.Copy(message, message2, message2.Length);
            for (int i = 0; i < numberOfFIRFilterTaps; i++)
            {
                // Assembled little-endian: byte 4i is the least significant byte of tap i.
                UInt32 rawData = (UInt32)((message2[(4 * i) + 0]) 
                                          | (message2[(4 * i) + 1] << 8) 
                                          | (message2[(4 * i) + 2] << 16) 
                                          | (message2[(4 * i) + 3] << 24));
                double data = FixedPoint.fixedPointToDouble(rawData, (UInt32)32, 24);
                // Written in place, so the array reference does not change.
                firCoefficients[i] = data;
            }
            // Keeps the protected copy equal to the taps just read, so a later recompute restores
            // them.
            if (this.AreCoefficientsProtected){
                Array.Copy(this.firCoefficients,this.protectedFirCoefficients,numberOfFIRFilterTaps);
            }
            this.FirCoefficientsString = string.Join(string.Empty,
                        firCoefficients.Select(coeff => Convert.ToString(coeff) + "\n")
                );
            this.updateFirTransferFunctionPoints();
            this.IsFIRPlotInconsistent = false;
        }

        /// <summary>
        /// Sums c_i·e^(-jω(i−N)) with ω = 2π times the normalized frequency and N the number of
        /// coefficients. The −N offset only adds linear phase, since the magnitude is unchanged.
        /// With unit-impulse taps the magnitude is 1 at every frequency; at frequency 0 the result
        /// is the plain sum of the coefficients.
        /// </summary>
        public Complex calcFIRTransferFunctionValue(double normalizedFrequency, double[] coefficients) 
        {
            double amplitude = 1.0;
            double real = 0.0;
            double imaginary = 0.0;
            double angularFrequency = 2.0 * Math.PI * normalizedFrequency;
            for (int i = 0; i < coefficients.Length; i++)
            {
                // The amplitude factor is always 1.0, so it does not change the sum.
                real += coefficients[i] * Math.Cos(angularFrequency * (i - coefficients.Length)) * amplitude;
                imaginary += coefficients[i] * Math.Sin((-angularFrequency) * (i - coefficients.Length)) * amplitude;
            }
            return new Complex(real, imaginary);
        }

        /// <summary>
        /// Returns the real part of the inverse DFT at one time bin: (1/N)·Σ(Re·cos − Im·sin). This
        /// equals Re{(1/N)·ΣH_i·e^(j2π·i·t/N)}. The conjugate-symmetric input built by
        /// calcFIRCoefficients makes the imaginary part zero, so the real part is the whole value.
        /// </summary>
        private double calcImpulseResponseValue(int timeBin, Complex[] transferFunction)
        {
            int numberOfTaps = transferFunction.Length;
            double normalizationFactor = 1.0 / numberOfTaps;
            double result = 0.0;
            // Despite its name, this holds the angular step 2π·t/N per frequency bin.
            double amplitude = 2.0 * Math.PI * timeBin / numberOfTaps;
            for (int i = 0; i < numberOfTaps; i++)
            {
                result += transferFunction[i].Real * Math.Cos(amplitude * i);
                result -= transferFunction[i].Imaginary * Math.Sin(amplitude * i);
            }
            result *= normalizationFactor;

            return result;
        }

        /// <summary>
        /// Reads the child elements of one Filter element into local values, then builds the filter
        /// from its Type attribute. Both English and German display names are accepted. Brickwall
        /// and Peak-Phase filters are always FIR and Allpass is always IIR, whatever kind is passed in.
        /// </summary>
        private static Filter consumeFilter(XmlReader reader, Equalizer equalizer, Filter.KindEnum kind)
        {
            // Read before ReadStartElement because the reader leaves the attributes once it moves
            // into the element's content.
            string filterTypeName = reader.GetAttribute("Type");
            reader.ReadStartElement();
            reader.MoveToContent();
            // These defaults are used for any child element that is missing.
            bool activated = false;
            bool protectFilter = false;

            int frequency = 0;
            double gain = 0.0;
            double qualityFactor = 0.0;
            SlopeEnum slope = SlopeEnum._12dbPerOctave;
            CharacteristicEnum characteristic = CharacteristicEnum.Butterworth;

            // Stops at the Filter end tag without consuming it, so the caller must call
            // ReadEndElement.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "Activated": activated = reader.ReadElementContentAsBoolean();
                        break;
                    case "Frequency": frequency = reader.ReadElementContentAsInt();
                        break;
                    case "QualityFactor": qualityFactor = reader.ReadElementContentAsDouble();
                        break;
                    case "Gain": gain = reader.ReadElementContentAsDouble();
                        break;
                    // Enum.Parse is case-sensitive and throws on an unknown name.
                    case "Slope": slope = (SlopeEnum)Enum.Parse(typeof(SlopeEnum), reader.ReadElementContentAsString());
                        break;
                    case "Characteristic": characteristic = (CharacteristicEnum)Enum.Parse(typeof(CharacteristicEnum),reader.ReadElementContentAsString());
                        break;
                    case "Protected": protectFilter = reader.ReadElementContentAsBoolean();
                        break;
                    // Any unexpected child element aborts the whole load.
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
                reader.MoveToContent();
            }

            Filter result;
            switch (filterTypeName)
            {
                case "Peak":
                case "Peak-Filter":
                    result = new PeakFilter(kind, frequency, qualityFactor, gain, activated, equalizer);
                    break;
                case "Notch":
                case "Notch-Filter":
                    result = new NotchFilter(kind, frequency, qualityFactor, activated, equalizer);
                    break;
                case "Bandpass": result = new Bandpass(kind, frequency, qualityFactor, activated, equalizer);
                    break;
                case "Highpass (XO)":
                case "Hochpass (C.o.)":
                    // Crossovers take only kind and equalizer in the constructor, and their other
                    // values are set afterwards; the quality factor and gain are not used.
                    result = new CrossoverHighpass(kind, equalizer);
                    result.Activated = activated;
                    result.Frequency = frequency;
                    (result as Crossover).Slope = slope;
                    (result as Crossover).Characteristic = characteristic;
                    break;
                case "Lowpass (XO)":
                case "Tiefpass (C.o.)":
                    result = new CrossoverLowpass(kind, equalizer);
                    result.Activated = activated;
                    result.Frequency = frequency;
                    (result as Crossover).Slope = slope;
                    (result as Crossover).Characteristic = characteristic;
                    break;
                case "High-Shelf": result = new HighShelf(kind, frequency, qualityFactor, gain, activated, equalizer);
                    break;
                case "Low-Shelf": result = new LowShelf(kind, frequency, qualityFactor, gain, activated, equalizer);
                    break;
                case "Brickwall HP": 
                case "Brickwall Highpass": result = new BrickHighpass(Filter.KindEnum.FIRFilter, frequency, activated, equalizer);
                    break;
                case "Brickwall LP": 
                case "Brickwall Lowpass": result = new BrickLowpass(Filter.KindEnum.FIRFilter, frequency, activated, equalizer);
                    break;
                case "Allpass": result = new Allpass(Filter.KindEnum.IIRFilter, frequency, qualityFactor, activated, equalizer);
                    break;
                case "Peak-Phase": result = new PeakPhaseFilter(Filter.KindEnum.FIRFilter, frequency, qualityFactor, gain, activated, equalizer);
                    break;
                default:
                    throw new Exception("Cannot parse filter type:" + filterTypeName);
            }
            // The flag from the file is applied whatever the filter type.
            result.IsProtected = protectFilter;
            return result;
        }

        public int getSamplingRate()
        {
            return this.parent.Parent.getDatasheet().SamplingRate;
        }

        public void sendMessage(Message message)
        {
            // Routed through the channel's owner, like the other sends in this class.
            this.Parent.Parent.sendMessage(message);
        }

        public Channel getChannel()
        {
            return this.parent;
        }

        /// <summary>
        /// Bin n sits at lower·resolution^n; for example, lower 20 and resolution 1.05 put bin 2 at
        /// 22.05 Hz. Each bin is the product of the activated filters, starting from 1, so bypass
        /// gives a flat response. Protected filters count only in admin mode, except crossovers,
        /// which always count. Points are written in place, so no IirTransferFunctionPoints
        /// notification is raised.
        /// </summary>
        public void updateIirTransferFunctionPoints()
        {
            for (int n = 0; n < this.parent.Parent.getDevice().mainViewModel.FrequencyBinCount; n++)
            {
                double frequency =
                    this.parent.Parent.getDevice().mainViewModel.FrequencyLowerBoundary *
                    Math.Pow(this.parent.Parent.getDevice().mainViewModel.FrequencyResolution, n);
                this.iirTransferFunctionPoints[n] =
                    (from filter in 
                        this.iirFilters
                    where !this.IIRBypassed         // Only activated filters
                    where filter.Activated
                    where this.parent.Parent.getDevice().mainViewModel.AdminMode || !filter.IsProtected 
                                    || filter is CrossoverLowpass || filter is CrossoverHighpass        // Only unprotected filters
                    select filter.transferFuncValue(frequency))
                    .Aggregate(new Complex(1.0, 0.0), (x, y) => { return x * y; });
            }
        }

        /// <summary>
        /// Single-frequency version that includes protected filters whatever the admin mode.
        /// </summary>
        public Complex calcIirTransferFunctionPointValue(double frequency)
        {
            return
                    (from filter in
                        this.iirFilters
                    where !this.IIRBypassed         // Only activated filters
                    where filter.Activated
                    select filter.transferFuncValue(frequency))
                    .Aggregate(new Complex(1.0, 0.0), (x, y) => { return x * y; });
        }

        public void updateFirTransferFunctionPoints()
        {
            // In admin mode it plots the actual taps with their delay. Otherwise it plots the
            // product of the visible FIR filters, without the opening-angle magnitude or the
            // window.
            if (parent.Parent.GetAdminMode())
            {
                // Replaces the array reference, while the other branch fills the existing array in
                // place.
                this.firTransferFunctionPoints = this.calcFIRTransferFunction();
            }
            else
            {
                for (int n = 0; n < this.parent.Parent.getDevice().mainViewModel.FrequencyBinCount; n++)
                {
                    double frequency =
                        this.parent.Parent.getDevice().mainViewModel.FrequencyLowerBoundary *
                        Math.Pow(this.parent.Parent.getDevice().mainViewModel.FrequencyResolution, n);
                    this.firTransferFunctionPoints[n] =
                        (from filter in
                            this.firFilters
                         where !this.FIRBypassed         // Only activated filters
                         where filter.Activated
                         where this.parent.Parent.getDevice().mainViewModel.AdminMode || !filter.IsProtected            
                                    || filter is CrossoverLowpass || filter is CrossoverHighpass 
                                    || filter is BrickLowpass || filter is BrickHighpass      // Only unprotected filters
                         select filter.transferFuncValue(frequency))
                         .Aggregate(new Complex(1.0, 0.0), (x, y) => { return x * y; });
                }
            }

        }

        #endregion

        #region persistent

        /// <summary>
        /// Writes the elements in a fixed order, with the raw taps only when protected or
        /// arbitrary. Booleans are lower-cased, the form ReadElementContentAsBoolean accepts. Taps
        /// use the en-GB culture so the decimal separator is a point, as ReadElementContentAsDouble
        /// expects.
        /// </summary>
        public void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("Equalizer");
            writer.WriteElementString("IIRBypassed", iirBypassed.ToString().ToLower());
            writer.WriteStartElement("IIRFilters");
            foreach (Filter filter in this.iirFilters)
            {
                filter.saveToFile(writer);
            }
            // WriteFullEndElement writes an explicit end tag even when the list is empty.
            writer.WriteFullEndElement();
            writer.WriteElementString("FIRBypassed", firBypassed.ToString().ToLower());
            writer.WriteStartElement("FIRFilters");
            foreach (Filter filter in this.firFilters)
            {
                filter.saveToFile(writer);
            }
            writer.WriteFullEndElement();
            writer.WriteElementString("IsWindowActivated", isWindowActivated.ToString().ToLower());
            if (this.areCoefficientsProtected || this.firType == FIRTypeEnum.arbitrary)
            {
                writer.WriteStartElement("FirCoefficients");
                foreach (double coefficient in this.firCoefficients)
                {
                    writer.WriteElementString("coeff", coefficient.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
                }
                writer.WriteFullEndElement();
                writer.WriteElementString("AreCoefficientsProtected", areCoefficientsProtected.ToString().ToLower());
                writer.WriteElementString("FIRType",firType.ToString().ToLower());
                writer.WriteElementString("CoefficientPath",coefficientPath.ToString());
            }
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Builds a fresh equalizer and fills it from child elements in any order. It works whether
        /// the reader sits on the Equalizer element or already inside it, and it stops at the first
        /// end tag.
        /// </summary>
        public static Equalizer readFromDocument(Channel parent, XmlReader reader)
        {
            Equalizer result = new Equalizer(parent);
            reader.MoveToContent();
            if (reader.Name == "Equalizer")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }
            while ((reader.Name != "Equalizer") && (reader.NodeType != XmlNodeType.EndElement))
            {
                switch(reader.Name)
                {
                    case "Version":
                                    reader.Read();

                                    // Any version text other than "1.1" aborts the load.
                                    if (reader.Value != "1.1")
                                    {
                                        throw new Exception(Properties.Resources.FileVersionDoesNotMatch);
                                    }
                                    reader.Read();
                                    reader.ReadEndElement();
                                    reader.MoveToContent();
                                    break;
                    case "IIRBypassed":
                        {
                            // The property setter only replots; no slot messages are sent here.
                            result.IIRBypassed = reader.ReadElementContentAsBoolean();
                            reader.MoveToContent(); 
                            break;
                        }
                    case "IIRFilters":
                        {
                            reader.ReadStartElement();
                            reader.MoveToContent();
                            while (reader.Name == "Filter")
                            {
                                // Capacity is checked before the filter is parsed. A filter beyond
                                // the limit is still consumed but then discarded with a warning.
                                bool hadRoom = result.hasUnusedIIRFilter();
                                Filter filter = consumeFilter(reader, result, Filter.KindEnum.IIRFilter);
                                if (hadRoom)
                                {
                                    result.IIRFilters.Add(filter);
                                }
                                else
                                    MessageBox.Show("Maximum IIR Filter Count reached. No further filters will be applied.", "Warning!", MessageBoxButton.OK, MessageBoxImage.Hand);
                                // Consumes the Filter end tag that consumeFilter stops at.
                                reader.ReadEndElement();
                                reader.MoveToContent();
                            }
                            reader.ReadEndElement();
                            reader.MoveToContent();
                            break;
                        }
                    case "FIRBypassed":
                        {
                            // The setter recomputes the taps and sends them.
                            result.FIRBypassed = reader.ReadElementContentAsBoolean();
                            reader.MoveToContent(); 
                            break;
                        }
                    case "FIRFilters":
                        {
                            reader.ReadStartElement();
                            reader.MoveToContent();
                            while (reader.Name == "Filter")
                            {
                                bool hadRoom = result.hasUnusedFIRFilter();
                                Filter filter = consumeFilter(reader, result, Filter.KindEnum.FIRFilter);
                                if (hadRoom)
                                {
                                    result.FIRFilters.Add(filter);
                                }
                                else
                                    MessageBox.Show("Maximum FIR Filter Count reached. No further filters will be applied.", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                                reader.ReadEndElement();
                                reader.MoveToContent();
                            }
                            // Recomputes once after all filters are added. Saved coefficients come
                            // later in the file and overwrite the result.
                            result.calcFIRCoefficients();
                            reader.ReadEndElement();
                            reader.MoveToContent(); 
                            break;
                        }
                    case "FirCoefficients" :
                    case "Coefficients" :
                        {
                            reader.ReadStartElement();
                            reader.MoveToContent();
                            int i = 0;
                            while(reader.Name == "coeff")
                            {
                                double coefficient = reader.ReadElementContentAsDouble();
                                // Stored by position. More coeff elements than taps throws
                                // IndexOutOfRangeException, and fewer leave the trailing taps as
                                // they were.
                                result.firCoefficients[i] = coefficient;
                                reader.MoveToContent();
                                i++;
                            }
                            reader.ReadEndElement();
                            reader.MoveToContent(); 
                            break;
                        }
                    case "AreCoefficientsProtected":
                        {
                            result.AreCoefficientsProtected = reader.ReadElementContentAsBoolean();
                            reader.MoveToContent(); 
                            break;
                        }
                    case "CoefficientPath":
                        {
                            result.CoefficientPath = reader.ReadElementContentAsString();
                            reader.MoveToContent(); 
                            break;
                        }
                    case "FIRType":
                    {
                        // Written to the field, so protection and the plot flag are not changed
                        // here.
                        result.firType = (FIRTypeEnum)Enum.Parse(typeof(FIRTypeEnum), reader.ReadElementContentAsString());
                        reader.MoveToContent();
                        break;
                    }
                    case "IsWindowActivated":
                    {
                        result.IsWindowActivated = reader.ReadElementContentAsBoolean();
                        reader.MoveToContent();
                        break;
                    }
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
                reader.MoveToContent();
            }
            // Consumes the closing tag of the equalizer's content.
            reader.ReadEndElement();
            return result;
        }

        #endregion
    }

}
