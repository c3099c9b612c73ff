/*
 * Represents a multi-channel device whose settings live in numbered presets, each with its own
 * inputs and outputs, and keeps that model in step with the hardware over a text message protocol.
 * Upload paths (Send, OverwriteDevice, ResetAndSend) turn each preset into meta and data byte
 * arrays and send them in 256-byte chunks, followed by FIR coefficients. Download paths
 * (SynchronizeDevice, SynchronizeAllPresets, SynchronizePreset) request those chunks back, parse
 * replies of the form type(setters)getters and load them into the presets with
 * SendMessagesActivated switched off. Comparing SaveDate with the newest preset ModificationDate
 * decides whether the device counts as saved. The device can also be written to XML and rebuilt
 * from it.
 */
using System;
using System.Linq;
using System.ComponentModel;
using OxyPlot;
using System.Windows;
using LandeBex.ViewModels;
using System.Windows.Threading;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Xml.Schema;
using LandeBex.Misc;
using System.Security.Authentication;
using System.Net.NetworkInformation;
using System.Windows.Media.Media3D;
using LandeBex.Enums;
using LandeBex.Views;
using DataFormats = System.Windows.DataFormats;
using System.Windows.Media.Effects;
using System.Globalization;
using System.Runtime.Remoting.Contexts;

namespace LandeBex.Models
{
    /// <summary>
    /// Builds on Device, whose fields (currentPreset, connectionStatus, communicator, the channel
    /// counts, the plot models and axes) this class fills and uses; currentPreset is held with the
    /// base Preset type and cast to MultiPreset wherever this class needs it.
    /// </summary>
    [Serializable]
    public class MultiDevice : Device, INotifyPropertyChanged
    {

        /// <summary>
        /// Holds one MultiPreset per data-sheet preset, numbered from 1 in list order, so preset
        /// number n sits at index n - 1; SynchronizeDevice and readFromDocument both rely on that
        /// mapping.
        /// </summary>
        private ObservableCollection<MultiPreset> presets = new ObservableCollection<MultiPreset>();
        /// <summary>
        /// The preset chosen in the user interface, kept apart from currentPreset; assigning it
        /// only raises a notification and sends nothing to the device.
        /// </summary>
        private MultiPreset selectedPreset;
        /// <summary>
        /// Filled from the first getter of a type 102 message in ParseMessage.
        /// </summary>
        private double deviceTemperature;
        /// <summary>
        /// One wrapper per output, created with output numbers counted from 1.
        /// </summary>
        private BooleanSignalGeneratorWrapper[] outputSignalGeneratorLinks;

        /// <summary>
        /// The typed data sheet. The DataSheet setter stores null here when it is given any other
        /// DataSheet type, because the assignment uses an as cast.
        /// </summary>
        private MultiDataSheet multiDataSheet;


        /// <summary>
        /// The setter swaps the whole collection and raises a notification; adding or removing
        /// single presets is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<MultiPreset> Presets { 
            get 
            {
                return presets;
            } 
            set
            {
                presets = value;
                OnPropertyChanged(nameof(Presets));
            }
        }


        /// <summary>
        /// Hides the base CurrentPreset behind a MultiPreset-typed one, and the getter yields null
        /// when currentPreset holds another Preset type. Assigning a preset makes the device switch
        /// to it. If the device is not in the online_saved state, the user is first asked whether
        /// to store the current state permanently, and may cancel.
        /// </summary>
        public new MultiPreset CurrentPreset
        {
            get
            {
                return currentPreset as MultiPreset;
            }
            set
            {
                // The preset selector pushes null into the previous device when the current device
                // changes; that is no change of preset.
                if (value == null)
                    return;
                // When everything is saved the switch happens without a prompt, in the same order
                // as the Yes and No cases: stop the LED timer, send loadPreset, then synchronise
                // the preset wrapper.
                if (connectionStatus == ConnectionStatus.online_saved )
                {
                    currentPreset = value;

                    // controlLEDTimer with false stops the timer; this setter never sends the true
                    // variant, while OverwriteDevice, ResetAndSend and both synchronise methods do
                    // so at their end.
                    Message stopTimerMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                    sendMessage(stopTimerMessage);

                    // loadPreset carries the preset number and the constant 1, the same arguments
                    // used wherever this class makes the device change presets.
                    Message changePresetMessage = new Message(Message.MessageType.loadPreset, new object[] { currentPreset.Number, 1 });
                    sendMessage(changePresetMessage);

                    SynchronizePresetWrapper(currentPreset);

                    // The notification is queued on the UI dispatcher at ContextIdle priority
                    // instead of being raised at once, so bound controls re-read CurrentPreset
                    // only after the current input handling has finished.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged(nameof(CurrentPreset)); }), DispatcherPriority.ContextIdle);
                } else
                {
                    // The resource text asks whether the current preset should be saved
                    // permanently; each of the three answers is handled below.
                    switch (MessageBox.Show(Properties.Resources.SaveCurrentPresetPermanently, "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                    {
                        // Yes sends savePresetPermanently before loadPreset, so the store command
                        // reaches the device while the old preset is still the loaded one.
                        case MessageBoxResult.Yes:
                            currentPreset = value;

                            Message stopTimerMessageYes = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                            sendMessage(stopTimerMessageYes);

                            Message saveMessage = new Message(Message.MessageType.savePresetPermanently, new object[] { });
                            sendMessage(saveMessage);

                            Message changePresetMessageYes = new Message(Message.MessageType.loadPreset, new object[] { currentPreset.Number, 1 });
                            sendMessage(changePresetMessageYes);

                            SynchronizePresetWrapper(currentPreset);

                            Application.Current.Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged(nameof(CurrentPreset)); }), DispatcherPriority.ContextIdle);
                            break;
                        // No switches without storing anything and then sets the status to
                        // online_saved, so the next change of preset goes through without a prompt
                        // unless the status is changed again in between.
                        case MessageBoxResult.No:
                            currentPreset = value;

                            Message stopTimerMessageNo = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                            sendMessage(stopTimerMessageNo);

                            Message changePresetMessageNo = new Message(Message.MessageType.loadPreset, new object[] { currentPreset.Number, 1 });
                            sendMessage(changePresetMessageNo);

                            SynchronizePresetWrapper(currentPreset);

                            Application.Current.Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged(nameof(CurrentPreset)); }), DispatcherPriority.ContextIdle);
                            this.ConnectionStatus = ConnectionStatus.online_saved;
                            break;
                        // Cancel leaves currentPreset unchanged and sends nothing; the queued
                        // notification makes bound selectors read back the unchanged preset.
                        case MessageBoxResult.Cancel:
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged(nameof(CurrentPreset)); }), DispatcherPriority.ContextIdle);
                            break;
                    }
                }

                
            }
        }

        public MultiPreset SelectedPreset
        {
            get
            {
                return selectedPreset;
            }
            set
            {
                selectedPreset = value;
                OnPropertyChanged(nameof(SelectedPreset));
            }
        }

        public double DeviceTemperature
        {
            get
            {
                return deviceTemperature;
            }
            set
            {
                deviceTemperature = value;
                OnPropertyChanged(nameof(DeviceTemperature));
            }
        }


        public BooleanSignalGeneratorWrapper[] OutputSignalGeneratorLinks
        {
            get
            {
                return outputSignalGeneratorLinks;
            }
            set
            {
                outputSignalGeneratorLinks = value;
                OnPropertyChanged(nameof(OutputSignalGeneratorLinks));
            }
        }
        /// <summary>
        /// Exposes the typed sheet through the base DataSheet type; this value drives channel
        /// counts, preset count, device type and the DataSheet.Dante check in ParseMessage.
        /// </summary>
        public override DataSheet DataSheet { 
            get { 
                return multiDataSheet;
            }
            set {
                multiDataSheet = value as MultiDataSheet;
                OnPropertyChanged(nameof(DataSheet));
            }
        }

        /// <summary>
        /// Looks up the data sheet by name through mainViewModel.GetDataSheet. When that result is
        /// not a MultiDataSheet, the cast yields null and the very next field access throws a
        /// NullReferenceException. The steps run in order because initializePlots reads
        /// currentPreset, which is set only after the presets exist.
        /// </summary>
        public MultiDevice(string name, MainViewModel mainViewModel) : base(mainViewModel)
        {
            this.multiDataSheet = mainViewModel.GetDataSheet(name) as MultiDataSheet;

            this.numberOfInputs = multiDataSheet.NumberOfInputs;
            this.numberOfOutputs = multiDataSheet.NumberOfOutputs;

            // The level arrays are sized from the data sheet: primary and secondary levels per
            // input, one level per output.
            inputPrimaryLevels = new double[numberOfInputs];
            inputSecondaryLevels = new double[numberOfInputs];
            outputLevels = new double[numberOfOutputs];
            // Presets are numbered from 1 with matching names; with NumberOfPresets 3 the list
            // holds "Preset 1" to "Preset 3" at indices 0 to 2.
            for (int i = 1; i <= multiDataSheet.NumberOfPresets; i++)
            {
                MultiPreset preset = new MultiPreset(i, "Preset " + i, this);

                presets.Add(preset);
            }
            // SaveDate is the time that updateConnectionStatus compares preset modification dates
            // with.
            SaveDate = DateTime.Now;

            // With zero presets, currentPreset and selectedPreset are left unset; otherwise the
            // first preset becomes both of them.
            if (multiDataSheet.NumberOfPresets != 0)
            {
                currentPreset = presets[0];
                selectedPreset = presets[0];
            }

            // initializePlots creates one series per output and per input of currentPreset, so it
            // needs a current preset; the two Update calls afterwards refresh the new series.
            initializePlots();
            UpdateOutputPlotSeries();
            UpdateInputPlot();
            initializeOutputSignalGeneratorLinks();

            
            // SendMessagesActivated is switched on only after all of the setup above has run.
            SendMessagesActivated = true;

            // isQTSeries is set only for these two exact DeviceType strings; any other type leaves
            // the field as it was.
            if (multiDataSheet.DeviceType == "hd QT8" || multiDataSheet.DeviceType == "hd QT12")
            {
                this.isQTSeries = true;
            }
        }

        /// <summary>
        /// Sets the current preset and notifies, with none of the CurrentPreset setter's prompt,
        /// device messages or status change. Reset and SynchronizeDevice use it, where the device
        /// needs no loadPreset.
        /// </summary>
        public void ChangeCurrentPresetWithoutMessageBox(MultiPreset newCurrentPreset)
        {
            currentPreset = newCurrentPreset;
            OnPropertyChanged(nameof(CurrentPreset));
        }

        /// <summary>
        /// Resets every preset, passing sendMessages on, then makes the first preset current
        /// without a prompt; with an empty preset list, presets[0] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override void Reset(bool sendMessages)
        {
            foreach (MultiPreset preset in presets)
            {
                preset.Reset(sendMessages);
            }
            ChangeCurrentPresetWithoutMessageBox(presets[0]);
        }
        
        /// <summary>
        /// An Offline status always leads to offline. Otherwise the device counts as saved only
        /// when no preset has a ModificationDate later than saveDate: if one preset was changed
        /// after the last save, the result is online_unsaved even when every other preset is older.
        /// </summary>
        public override void updateConnectionStatus()
        {
            if (status == StatusType.Offline)
            {
                this.ConnectionStatus = ConnectionStatus.offline;
            } else
            {
                // Max throws InvalidOperationException on an empty preset list, so this branch
                // needs at least one preset.
                if (presets.Max(p => p.ModificationDate) <= saveDate)
                {
                    this.ConnectionStatus = ConnectionStatus.online_saved;
                }
                else
                {
                    this.ConnectionStatus = ConnectionStatus.online_unsaved;
                }
            }
        }

        /// <summary>
        /// Rebuilds the array for the current output count; wrapper i gets output number i + 1, so
        /// four outputs give numbers 1 to 4.
        /// </summary>
        private void initializeOutputSignalGeneratorLinks()
        {
            outputSignalGeneratorLinks = new BooleanSignalGeneratorWrapper[numberOfOutputs];
            for (int i = 0; i < numberOfOutputs; i++)
            {
                outputSignalGeneratorLinks[i] = new BooleanSignalGeneratorWrapper(false, this, i + 1);
            }
        }

        /// <summary>
        /// Copies every preset of rDevice into tDevice, index by index and with the flag true. It
        /// then recalculates the FIR coefficients for the outputs of Presets[i] on this instance,
        /// and updates the FIR transfer function points only in admin mode. Both arguments must be
        /// MultiDevice, because the as casts give null otherwise, and tDevice needs at least as
        /// many presets as rDevice.
        /// </summary>
        public void Load(Device rDevice, Device tDevice) 
        {
            MultiDevice readDevice = rDevice as MultiDevice;
            MultiDevice targetDevice = tDevice as MultiDevice;

            int i = 0;
            for (i = 0; i < readDevice.Presets.Count; i++)
            {
                targetDevice.presets[i].Load(readDevice.Presets[i], true);
                foreach (Output output in Presets[i].Outputs)
                {
                    output.Equalizer.calcFIRCoefficients();
                    if (mainViewModel.AdminMode)
                    {
                        output.Equalizer.updateFirTransferFunctionPoints();
                    }
                }
                readDevice.UpdateOutputPlotSeries();   
            }
        }

        /// <summary>
        /// Copies each preset of the given device into the preset at the same index here, with the
        /// flag false; this device needs at least as many presets as the source, or the indexer
        /// throws.
        /// </summary>
        public override void Load(Device device) {

            MultiDevice multiDevice = device as MultiDevice;

            int i = 0;
            for (i = 0; i < multiDevice.Presets.Count; i++)
            {
                this.Presets[i].Load(multiDevice.Presets[i], false);
            }
        }

        /// <summary>
        /// Returns the current preset's collection, so the result changes whenever the current
        /// preset changes.
        /// </summary>
        public override ObservableCollection<Output> GetOutputs()
        {
            return currentPreset.Outputs;
        }

        /// <summary>
        /// As with GetOutputs, this is the current preset's own collection and not a copy made
        /// here.
        /// </summary>
        public override ObservableCollection<Input> GetInputs()
        {
            return currentPreset.Inputs;
        }

        /// <summary>
        /// Resets the model with messaging switched off and clears the message log. It then
        /// switches messaging back on and, only when a communicator exists, uploads every preset,
        /// saves, reloads the current preset on the device and restarts the LED timer. The device
        /// Name is set to the data sheet's DeviceType at the start.
        /// </summary>
        public override void ResetAndSend(IProgress<int> progressHandler)
        {
            MultiDevice device = this;

            // Name is replaced whether or not a communicator is present.
            Name = this.DataSheet.DeviceType.ToString();
            device.SendMessagesActivated = false;
            device.Reset(true);
            // Messages is cleared synchronously on the UI dispatcher, the same way ParseMessage
            // adds entries to it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                device.Messages.Clear();
            });
            device.SendMessagesActivated = true;

            // sending messages if we are connected
            if (device.communicator != null)
            {
                // The LED timer is stopped for the whole upload and started again after the final
                // loadPreset.
                Message stopTimerMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                device.sendMessage(stopTimerMessage);

                foreach (MultiPreset preset in device.Presets)
                {
                    // Progress is the preset number as a share of the preset count: with 8
                    // presets, preset 2 reports Convert.ToInt32(2 / 8 * 100) = 25 and the last
                    // reports 100, each before that preset is sent.
                    int progress = Convert.ToInt32((double)preset.Number / (double)device.Presets.Count * 100.0);
                    if (progressHandler != null) {  progressHandler.Report(progress); }

                    // sending preset meta information to the device
                    PresetMetaWrapper metaWrapper = new PresetMetaWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                    metaWrapper.fromPreset(preset);
                    byte[] messageInBytes = metaWrapper.toBytes();
                    // The chunk count is the ceiling of length / 256, using double division: 700
                    // bytes give 2.73, rounded up to 3 messages, while an exact 512 gives 2.
                    int numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(messageInBytes.Length / 256D)));

                    for (int i = 0; i < numberOfMessages; i++)
                    {
                        // Each chunk message carries the preset number and the chunk index i;
                        // generateMessageHelper receives the whole array together with i.
                        Message saveMessage = new Message(Message.MessageType.savePresetMeta, new object[] { preset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(messageInBytes, i, true) });
                        device.sendMessage(saveMessage);
                    }

                    // sending preset data to the device
                    PresetWrapper wrapper = new PresetWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                    wrapper.fromPreset(preset);

                    messageInBytes = wrapper.toBytes();
                     
                    numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(messageInBytes.Length / 256D)));

                    for (int i = 0; i < numberOfMessages; i++)
                    {
                        Message saveMessage = new Message(Message.MessageType.savePreset, new object[] { preset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(messageInBytes, i, true) });
                        device.sendMessage(saveMessage);
                    }

                    // sending FIR coefficients
                    foreach (Input input in preset.Inputs)
                    {
                        // FIR coefficients go after the meta and data chunks, first for every
                        // input and then for every output, each tagged with the preset number.
                        input.Equalizer.sendFIRMessage(preset.Number, false);
                    }
                    foreach (Output output in preset.Outputs)
                    {
                        output.Equalizer.sendFIRMessage(preset.Number, false);
                    }

                }
                // SaveDate is set after the last preset is sent, so updateConnectionStatus reports
                // online_saved unless a preset's ModificationDate is later still.
                device.SaveDate = DateTime.Now;
                device.updateConnectionStatus();
                
                // The device is told to load the current preset again after all presets have been
                // rewritten.
                Message changePreset = new Message(Message.MessageType.loadPreset, new object[] { device.CurrentPreset.Number, 1 });
                device.sendMessage(changePreset);

                Message startTimerMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                device.sendMessage(startTimerMessage);
            }

            
        }

        /// <summary>
        /// Runs the same per-preset upload as ResetAndSend (meta chunks, data chunks, FIR
        /// coefficients), then updates SaveDate and the status. It sends no LED timer messages and
        /// no loadPreset, and it does not check for a communicator itself.
        /// </summary>
        public override void Send(IProgress<int> progressHandler)
        {
            MultiDevice device = this;

            foreach (MultiPreset preset in device.Presets)
            {
                int progress = Convert.ToInt32((double)preset.Number / (double)device.Presets.Count * 100.0);
                if (progressHandler != null) { progressHandler.Report(progress); }

                // sending preset meta information to the device
                PresetMetaWrapper metaWrapper = new PresetMetaWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                metaWrapper.fromPreset(preset);
                byte[] messageInBytes = metaWrapper.toBytes();
                int numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(messageInBytes.Length / 256D)));

                for (int i = 0; i < numberOfMessages; i++)
                {
                    Message saveMessage = new Message(Message.MessageType.savePresetMeta, new object[] { preset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(messageInBytes, i, true) });
                    device.sendMessage(saveMessage);
                }

                // sending preset data to the device
                PresetWrapper wrapper = new PresetWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                wrapper.fromPreset(preset);

                messageInBytes = wrapper.toBytes();

                numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(messageInBytes.Length / 256D)));

                for (int i = 0; i < numberOfMessages; i++)
                {
                    Message saveMessage = new Message(Message.MessageType.savePreset, new object[] { preset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(messageInBytes, i, true) });
                    device.sendMessage(saveMessage);
                }

                // sending FIR coefficients
                foreach (Input input in preset.Inputs)
                {
                    input.Equalizer.sendFIRMessage(preset.Number, false);
                }
                foreach (Output output in preset.Outputs)
                {
                    output.Equalizer.sendFIRMessage(preset.Number, false);
                }

            }
            device.SaveDate = DateTime.Now;
            device.updateConnectionStatus();
        }

        /// <summary>
        /// Returns a new array with first followed by second; lengths 3 and 2 give a 5-byte array
        /// with second starting at index 3. A null argument throws on its Length.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] bytes = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, bytes, 0, first.Length);
            Buffer.BlockCopy(second, 0, bytes, first.Length, second.Length);
            return bytes;
        }

        /// <summary>
        /// Uploads every preset the same way as Send, then saves and updates the status. Afterwards
        /// it makes the device load the current preset and starts the LED timer, which this method
        /// does not stop beforehand.
        /// </summary>
        public override void OverwriteDevice(IProgress<int> progressHandler)
        {
            MultiDevice device = this;

            foreach (MultiPreset preset in device.Presets)
            {
                int progress = Convert.ToInt32((double)preset.Number / (double)device.Presets.Count * 100.0);
                if (progressHandler != null) { progressHandler.Report(progress); }

                // sending preset meta information to the device
                PresetMetaWrapper metaWrapper = new PresetMetaWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                metaWrapper.fromPreset(preset);
                byte[] messageInBytes = metaWrapper.toBytes();
                int numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(messageInBytes.Length / 256D)));

                for (int i = 0; i < numberOfMessages; i++)
                {
                    Message saveMessage = new Message(Message.MessageType.savePresetMeta, new object[] { preset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(messageInBytes, i, true) });
                    device.sendMessage(saveMessage);
                }

                // sending preset data to the device
                PresetWrapper wrapper = new PresetWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                wrapper.fromPreset(preset);

                messageInBytes = wrapper.toBytes();

                numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(messageInBytes.Length / 256D)));

                for (int i = 0; i < numberOfMessages; i++)
                {
                    Message saveMessage = new Message(Message.MessageType.savePreset, new object[] { preset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(messageInBytes, i, true) });
                    device.sendMessage(saveMessage);
                }

                // sending FIR coefficients
                foreach (Input input in preset.Inputs)
                {
                    input.Equalizer.sendFIRMessage(preset.Number, false);
                }
                foreach (Output output in preset.Outputs)
                {
                    output.Equalizer.sendFIRMessage(preset.Number, false);
                }

            }
            device.SaveDate = DateTime.Now;
            device.updateConnectionStatus();

            Message changePreset = new Message(Message.MessageType.loadPreset, new object[] { device.CurrentPreset.Number, 1 });
            device.sendMessage(changePreset);

            Message startTimerMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
            device.sendMessage(startTimerMessage);
        }

        // this function overwrites the software settings with the device settings
        public override void SynchronizeDevice(IProgress<int> progressHandler)
        {
            // Reads the device info, every preset (fully only for the one active on the device),
            // network settings on Ethernet, standby, GPIO and auto power on settings. Any
            // exception is held until the cleanup, timer restart, status update and plot refresh
            // have run, and is then rethrown.
            MultiDevice device = this;
            // The LED timer is stopped before the first request and started again after the
            // finally block, whether or not reading succeeded.
            Message stopTimerMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
            device.sendMessage(stopTimerMessage);

            // RefreshModificationDateActivated is switched off for the whole read and switched
            // back on in finally.
            device.RefreshModificationDateActivated = false;
            Exception error = null;
            try
            {
                // reading preset on stage
                Message infoMessage = new Message(Message.MessageType.requestDeviceInfos, new object[] { });
                // Every request in this method is sent with the flag false and answered by exactly
                // one Communicator.Receive. When Communicator is null, resultMessage is null and
                // the Split below throws, which ends up in error.
                device.sendMessage(infoMessage, false);
                string resultMessage = device.Communicator?.Receive();

                // Replies look like type(setters)getters. Splitting at '(' and ')' gives three
                // parts, and setters and getters are then split at ';'. For example, "5(1;2)a;b"
                // gives type 5, setters "1","2" and getters "a","b".
                string[] splittedResultMessage = resultMessage.Split(new char[] { '(', ')' });

                int messageType = Convert.ToInt32(splittedResultMessage[0]);
                string setters = splittedResultMessage[1];
                string getters = splittedResultMessage[2];

                // The fourth getter (index 3) of the device info reply holds the number of the
                // preset currently active on the device, counted from 1.
                string[] splittedSetters = setters.Split(new char[] { ';' });
                string[] splittedGetters = getters.Split(new char[] { ';' });
                // current preset => setting current preset
                int presetNumber = Convert.ToInt32(splittedGetters[3]);

                // request info about all presets
                foreach (MultiPreset preset in device.Presets)
                {
                    // Progress is reported as in the upload methods: preset number over preset
                    // count, times 100.
                    int progress = Convert.ToInt32((double)preset.Number / (double)device.Presets.Count * 100.0);
                    if (progressHandler != null) { progressHandler.Report(progress); }
                    // Only the preset active on the device is read in full. The others get just
                    // their name, modification date and note from requestPresetInfo, which keeps
                    // the rest of their data as it is in the software.
                    if (preset.Number == presetNumber)
                    {
                        SynchronizePreset(preset); // also gets preset info
                    }
                    else
                    {
                        infoMessage = new Message(Message.MessageType.requestPresetInfo, new object[] { preset.Number });
                        device.sendMessage(infoMessage, false);
                        resultMessage = device.Communicator?.Receive();

                        splittedResultMessage = resultMessage.Split(new char[] { '(', ')' });

                        messageType = Convert.ToInt32(splittedResultMessage[0]);
                        setters = splittedResultMessage[1];
                        getters = splittedResultMessage[2];

                        splittedSetters = setters.Split(new char[] { ';' });
                        splittedGetters = getters.Split(new char[] { ';' });

                        // Messaging is switched off while the read values are assigned and
                        // switched on again afterwards, as around every other assignment of
                        // device-read values in this method.
                        device.SendMessagesActivated = false;
                        preset.Name = splittedGetters[0].TrimEnd();
                        // The date is parsed with the de-DE culture and its date format; TrimEnd
                        // removes trailing whitespace from the name and note.
                        preset.ModificationDate = DateTime.Parse(splittedGetters[1], CultureInfo.CreateSpecificCulture("de-DE"));
                        preset.Note = splittedGetters[2].TrimEnd();

                        device.SendMessagesActivated = true;
                    }
                }

                // The reported number maps to index number - 1, so a device reporting preset 3
                // makes presets[2] current. A number outside the list throws
                // ArgumentOutOfRangeException, which is caught into error.
                device.ChangeCurrentPresetWithoutMessageBox(device.Presets[presetNumber - 1]);

                // The UI selection is moved to the same preset so that both agree after
                // synchronising.
                device.SelectedPreset = device.CurrentPreset;


                // Network settings are requested only when the communicator is an
                // EthernetCommunicator; other communicators skip this step.
                if (device.Communicator is EthernetCommunicator)
                {
                    EthernetCommunicator ethernetCommunicator = device.Communicator as EthernetCommunicator;
                    infoMessage = new Message(Message.MessageType.requestNetworkSettings);
                    device.sendMessage(infoMessage, false);
                    resultMessage = device.Communicator?.Receive();

                    splittedResultMessage = resultMessage.Split(new char[] { '(', ')' });

                    messageType = Convert.ToInt32(splittedResultMessage[0]);
                    setters = splittedResultMessage[1];
                    getters = splittedResultMessage[2];

                    splittedSetters = setters.Split(new char[] { ';' });
                    splittedGetters = getters.Split(new char[] { ';' });

                    // The DHCP flag is parsed as an integer and then converted to bool, so "0"
                    // gives false and any other number gives true.
                    ethernetCommunicator.DHCPMode = Convert.ToBoolean(Convert.ToInt16(splittedSetters[0]));
                    // Getters 0 to 4 are converted by StringToByteArrayFastest into the MAC, IP,
                    // gateway, subnet mask and DNS byte arrays, in that order.
                    ethernetCommunicator.MACAddressByteArray = TypeConvertions.StringToByteArrayFastest(splittedGetters[0]);
                    ethernetCommunicator.IPAddressByteArray = TypeConvertions.StringToByteArrayFastest(splittedGetters[1]);
                    ethernetCommunicator.GatewayAddressByteArray = TypeConvertions.StringToByteArrayFastest(splittedGetters[2]);
                    ethernetCommunicator.SubnetMaskByteArray = TypeConvertions.StringToByteArrayFastest(splittedGetters[3]);
                    ethernetCommunicator.DNSByteArray = TypeConvertions.StringToByteArrayFastest(splittedGetters[4]);
                }

                // Standby settings are read next: setter 0 is the active flag, getter 0 the sleep
                // time in minutes and getter 1 the wake-up threshold in decibels.
                infoMessage = new Message(Message.MessageType.requestStandbyModeSettings);
                device.sendMessage(infoMessage, false);
                resultMessage = device.Communicator?.Receive();

                splittedResultMessage = resultMessage.Split(new char[] { '(', ')' });

                messageType = Convert.ToInt32(splittedResultMessage[0]);
                setters = splittedResultMessage[1];
                getters = splittedResultMessage[2];

                splittedSetters = setters.Split(new char[] { ';' });
                splittedGetters = getters.Split(new char[] { ';' });

                device.SendMessagesActivated = false;
                sleepTimer.IsActive = Convert.ToBoolean(Convert.ToInt16(splittedSetters[0]));
                sleepTimer.SleepTimeInMinutes = Convert.ToUInt16(splittedGetters[0]);
                // The threshold is parsed with the invariant culture, so a reply of "-40.5" is
                // read with a dot as the decimal separator.
                sleepTimer.WakeupThresholdDecibels = Convert.ToDouble(splittedGetters[1], System.Globalization.CultureInfo.InvariantCulture);
                device.SendMessagesActivated = true;

                // GPIO mode: getter 0 is passed to Enum.Parse, which accepts a member name or a
                // numeric string; an unknown name throws ArgumentException, which ends up in
                // error.
                infoMessage = new Message(Message.MessageType.requestGPIOModeSettings);
                device.sendMessage(infoMessage, false);
                resultMessage = device.Communicator?.Receive();

                splittedResultMessage = resultMessage.Split(new char[] { '(', ')' });

                messageType = Convert.ToInt32(splittedResultMessage[0]);
                setters = splittedResultMessage[1];
                getters = splittedResultMessage[2];

                splittedSetters = setters.Split(new char[] { ';' });
                splittedGetters = getters.Split(new char[] { ';' });

                device.SendMessagesActivated = false;
                GpioMode = (GPIOModeEnum)Enum.Parse(typeof(GPIOModeEnum), splittedGetters[0]);
                device.SendMessagesActivated = true;

                // Auto power on: getter 0 is read as an integer flag, where 0 means off and any
                // other number means on.
                infoMessage = new Message(Message.MessageType.requestAutoPowerOnModeSettings);
                device.sendMessage(infoMessage, false);
                resultMessage = device.Communicator?.Receive();

                splittedResultMessage = resultMessage.Split(new char[] { '(', ')' });

                messageType = Convert.ToInt32(splittedResultMessage[0]);
                setters = splittedResultMessage[1];
                getters = splittedResultMessage[2];

                splittedSetters = setters.Split(new char[] { ';' });
                splittedGetters = getters.Split(new char[] { ';' });

                device.SendMessagesActivated = false;
                AutoPowerOnMode = Convert.ToBoolean(Convert.ToInt16(splittedGetters[0]));

                device.SendMessagesActivated = true;

            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                // Runs on success and on failure alike, so messaging and modification-date refresh
                // are always switched back on and IsBusy is cleared.
                device.SendMessagesActivated = true;
                device.RefreshModificationDateActivated = true;
                device.IsBusy = false;
            }

            Message startTimerMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
            device.sendMessage(startTimerMessage);

            // SaveDate is set after a complete reading so that updateConnectionStatus sees all
            // presets as saved (modification dates not newer than SaveDate). A failure goes to the
            // caller.
            if (error == null)
                device.SaveDate = DateTime.Now;
            // The status is computed even after a failure; SaveDate then stays at its old value,
            // so presets already read may count as unsaved.
            device.updateConnectionStatus();

            // The plots are redrawn from whatever was read, including after a partial read.
            device.UpdateInputPlot();
            device.UpdateOutputPlotSeries();
            if (error != null)
                throw error;
        }

        // this function overwrites the software settings with the device settings
        public override void SynchronizeAllPresets(IProgress<int> progressHandler)
        {
            // Reads every preset in full through SynchronizePreset. Unlike SynchronizeDevice, it
            // reads no device info, network, standby, GPIO or auto power on settings and does not
            // change the current preset. Failure handling follows the same hold, clean up and
            // rethrow order.
            MultiDevice device = this;
            Message stopTimerMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
            device.sendMessage(stopTimerMessage);

            device.RefreshModificationDateActivated = false;
            Exception error = null;
            try
            {
                // request info about all presets
                foreach (MultiPreset preset in device.Presets)
                {
                    int progress = Convert.ToInt32((double)preset.Number / (double)device.Presets.Count * 100.0);
                    if (progressHandler != null) { progressHandler.Report(progress); }
                    // SynchronizePreset switches SendMessagesActivated back on itself if it fails,
                    // which is why the finally block here leaves that flag alone.
                    SynchronizePreset(preset); // also gets preset info
                }

            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                // Switched back on and IsBusy cleared whether or not every preset was read.
                device.RefreshModificationDateActivated = true;
                device.IsBusy = false;
            }

            Message startTimerMessage = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
            device.sendMessage(startTimerMessage);

            // SaveDate moves only when all presets were read, so after a failure the status
            // compares against the previous save.
            if (error == null)
                device.SaveDate = DateTime.Now;
            device.updateConnectionStatus();

            device.UpdateInputPlot();
            device.UpdateOutputPlotSeries();
            if (error != null)
                throw error;
        }

        /// <summary>
        /// Demo devices return at once with nothing read. Otherwise the preset data and then its
        /// meta data are read chunk by chunk, each is loaded into the preset with messaging off,
        /// and every input and output equalizer is asked for its FIR coefficients. On any exception
        /// SendMessagesActivated is switched back on before the exception is rethrown.
        /// </summary>
        public override void SynchronizePreset(Preset preset)
        {
            MultiPreset presetMulti = preset as MultiPreset;
            MultiDevice device = this;

            if (device.IsDemo)
            {
                return;
            }

            try
            {
                // The wrapper's size() decides how many bytes, and so how many 256-byte chunks,
                // are requested for this preset.
                PresetWrapper presetWrapper = new PresetWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                byte[] readBytes = readPresetWrapper(presetMulti.Number, presetWrapper.size());
                presetWrapper.fromBytes(readBytes);
                device.SendMessagesActivated = false;
                // Messaging is off only while the wrapper writes into the preset, and back on
                // before the meta data is requested.
                presetWrapper.load(presetMulti);
                device.SendMessagesActivated = true;

                // Meta data is read after the preset data, the reverse of the upload order.
                PresetMetaWrapper metaWrapper = new PresetMetaWrapper(device.NumberOfInputs, device.NumberOfOutputs);
                byte[] readMetaBytes = readPresetMetaWrapper(presetMulti.Number, metaWrapper.size());
                metaWrapper.fromBytes(readMetaBytes);
                device.SendMessagesActivated = false;
                metaWrapper.load(presetMulti);
                device.SendMessagesActivated = true;

                // FIR coefficients are requested separately for every input and then every output
                // of this preset.
                foreach (Input input in presetMulti.Inputs)
                {
                    input.Equalizer.RequestFirCoefficients();
                }
                foreach (Output output in presetMulti.Outputs)
                {
                    output.Equalizer.RequestFirCoefficients();
                }
            }
            catch (Exception)
            {
                device.SendMessagesActivated = true;
                throw;
            }
        }

        /// <summary>
        /// Requests ceil(size / 256) chunks with requestPresetMeta (preset number, chunk index) and
        /// copies 256 bytes from each reply into a buffer of 256 times the chunk count. The buffer
        /// is then cut down to size: size 600 gives 3 requests, a 768-byte buffer and the first 600
        /// bytes as the result.
        /// </summary>
        private byte[] readPresetMetaWrapper(int presetNumber, int size)
        {

            MultiDevice device = this;
            int messageNumber = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(size / 256D)));
            byte[] messages = new byte[256 * messageNumber];
            string testString = "";

            for (int i = 0; i < messageNumber; i++)
            {
                Message message = new Message(Message.MessageType.requestPresetMeta, new object[] { presetNumber, i });
                device.sendMessage(message, false);
                string resultMessage = device.Communicator?.Receive();
                var length = resultMessage.Length;
                testString += resultMessage;
                string[] splittedResultMessage = resultMessage.Split(new char[] { '(', ')' });

                int messageType = Convert.ToInt32(splittedResultMessage[0]);
                string setters = splittedResultMessage[1];
                string getters = splittedResultMessage[2];

                string[] splittedSetters = setters.Split(new char[] { ';' });
                string[] splittedGetters = getters.Split(new char[] { ';' });
                string hexString = splittedGetters[0].Split(new char[] { ';' })[0];
                int numberOfBytes = Convert.ToInt32(splittedSetters[0]);
                // Spaces in hexString are replaced by '0' before conversion. A reply that decodes
                // to fewer than 256 bytes makes bytes[j] throw IndexOutOfRangeException in the
                // copy below.
                byte[] bytes = TypeConvertions.StringToByteArrayFastest(hexString.Replace(' ', '0'));
                for (int j = 0; j < 256; j++)
                {
                    messages[i * 256 + j] = bytes[j];
                }
            }

            // Only the first size bytes are kept, dropping the unused tail of the last chunk.
            byte[] resultingBytes = new byte[size];
            System.Array.Copy(messages, resultingBytes, resultingBytes.Length);

            return resultingBytes;
        }

        /// <summary>
        /// Works like readPresetMetaWrapper but with requestPreset. A size of exactly 256 needs one
        /// request and keeps the whole chunk, while 257 needs two and keeps a single byte of the
        /// second.
        /// </summary>
        private byte[] readPresetWrapper(int presetNumber, int size)
        {

            MultiDevice device = this;
            int messageNumber = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(size / 256D)));
            byte[] messages = new byte[256 * messageNumber];
            string testString = "";

            for (int i = 0; i < messageNumber; i++)
            {
                Message message = new Message(Message.MessageType.requestPreset, new object[] { presetNumber, i });
                device.sendMessage(message, false);
                string resultMessage = device.Communicator?.Receive();
                var length = resultMessage.Length;
                testString += resultMessage;
                string[] splittedResultMessage = resultMessage.Split(new char[] { '(', ')' });

                int messageType = Convert.ToInt32(splittedResultMessage[0]);
                string setters = splittedResultMessage[1];
                string getters = splittedResultMessage[2];

                string[] splittedSetters = setters.Split(new char[] { ';' });
                string[] splittedGetters = getters.Split(new char[] { ';' });
                string hexString = splittedGetters[0].Split(new char[] { ';' })[0];
                int numberOfBytes = Convert.ToInt32(splittedSetters[0]);
                // The same conversion as for meta data: spaces become '0', and every reply must
                // provide at least 256 bytes.
                byte[] bytes = TypeConvertions.StringToByteArrayFastest(hexString.Replace(' ', '0'));
                for (int j = 0; j < 256; j++)
                {
                    messages[i * 256 + j] = bytes[j];
                }
            }

            // Trims the chunk buffer to the size the PresetWrapper expects for fromBytes.
            byte[] resultingBytes = new byte[size];
            System.Array.Copy(messages, resultingBytes, resultingBytes.Length);

            return resultingBytes;
        }

        /// <summary>
        /// Parses one reply of the form type(setters)getters. Type 102 updates the temperature and
        /// the level meters of the current preset. Types 6, 81 and 84 are accepted and ignored, and
        /// any other type adds an error entry to Messages. Parsing errors such as too few parts are
        /// caught and logged to Messages instead of being thrown.
        /// </summary>
        public override void ParseMessage(string msg)
        {
            try
            {

                string[] splittedMessage = msg.Split(new char[] { '(', ')' });

                int messageType = Convert.ToInt32(splittedMessage[0]);
                string setters = splittedMessage[1];
                string getters = splittedMessage[2];

                string[] splittedSetters = setters.Split(new char[] { ';' });
                string[] splittedGetters = getters.Split(new char[] { ';' });

                switch (messageType)
                {
                    // A type 102 metering message holds the temperature first, then the levels of
                    // the current preset's inputs, then those of its outputs.
                    case 102:
                        {
                            // Ignored while the main view model has no current device.
                            if (mainViewModel.CurrentDevice == null) {  break; }
                            double result;
                            // TryParse leaves result at 0 when a value cannot be read, so an
                            // unreadable field shows as 0 instead of throwing.
                            Double.TryParse(splittedGetters[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                            DeviceTemperature = result;

                            // counter walks the getters. With 2 inputs without DataSheet.Dante and
                            // 2 outputs, indices 1 and 2 go to input 1, 3 and 4 to input 2, 5 and
                            // 6 to output 1, 7 and 8 to output 2. A message with fewer getters
                            // throws IndexOutOfRangeException, which is logged below.
                            int counter = 1;

                            foreach (Input input in currentPreset.Inputs)
                            {
                                // With DataSheet.Dante set, each input takes four values (peak and
                                // RMS, primary and then secondary); otherwise it takes only the
                                // primary peak and RMS.
                                if (this.DataSheet.Dante)
                                {
                                    Double.TryParse(splittedGetters[counter], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                                    input.PeakLevelPrimary = result;

                                    counter++;
                                    Double.TryParse(splittedGetters[counter], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                                    input.RMSLevelPrimary = result;

                                    counter++;
                                    Double.TryParse(splittedGetters[counter], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                                    input.PeakLevelSecondary = result;

                                    counter++;
                                    Double.TryParse(splittedGetters[counter], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                                    input.RMSLevelSecondary = result;
                                    counter++;
                                } else
                                {
                                    Double.TryParse(splittedGetters[counter], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                                    input.PeakLevelPrimary = result;

                                    counter++;
                                    Double.TryParse(splittedGetters[counter], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                                    input.RMSLevelPrimary = result;
                                    counter++;
                                }
                            }
                            // Each output takes two values, peak voltage and then RMS voltage,
                            // after all the input values.
                            foreach (Output output in currentPreset.Outputs)
                            {
                                Double.TryParse(splittedGetters[counter], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                                output.PeakVoltageLevel = result;
                                counter++;
                                Double.TryParse(splittedGetters[counter], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                                output.RMSVoltageLevel = result;
                                counter++;
                            }
                            // Notifications for the three level properties are raised once, after
                            // every channel has been updated.
                            OnPropertyChanged(nameof(InputPrimaryLevels));
                            OnPropertyChanged(nameof(InputSecondaryLevels));
                            OnPropertyChanged(nameof(OutputLevels));
                            break;
                        }
                    // These three message types are acknowledged without any processing.
                    case 6:
                        break;
                    case 81:
                        break;
                    case 84:
                        break;
                    // Any other type is logged with the raw message text in quotes.
                    default:
                        Message error = new Message(Message.MessageType.error, new object[] { Properties.Resources.ReceivedWrongMessage + ": \"" + msg + "\"" });
                        error.Status = Message.MessageStatus.error;
                        // Messages is changed through the UI dispatcher, synchronously.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this.Messages.Add(error);
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception text is logged here, not the raw message.
                Message error = new Message(Message.MessageType.error, new object[] { Properties.Resources.ReceivedErroneousMessage + Properties.Resources.ReceivedWrongMessage + ":\n\"" + ex.Message + "\"." });
                error.Status = Message.MessageStatus.error;
                Application.Current.Dispatcher.Invoke(() => { 
                    this.Messages.Add(error); 
                });
            }

        }

        public override void CreateSpecificMessageString(Message message)
        {

        }

        /// <summary>
        /// Builds the output and input magnitude plots. Each has a logarithmic frequency axis
        /// bounded by the main view model's frequency limits and a linear magnitude axis fixed to
        /// -30 to 15, with zoom off on all four axes. One LineSeries is created per output and per
        /// input of currentPreset, coloured from that channel and filled with zero points.
        /// </summary>
        private void initializePlots()
        {
            plotModelOutputMagnitude = new PlotModel();
            plotModelOutputMagnitude.Background = OxyColors.Transparent;
            plotModelOutputMagnitude.PlotAreaBackground = OxyColors.Transparent;

            // Major ticks every 10 and minor ticks every 5 across -30 to 15; the absolute limits
            // match the visible range, so the scale cannot be panned away from it.
            magnitudeAxis = new LinearAxis();
            this.magnitudeAxis.Minimum = -30;
            this.magnitudeAxis.Maximum = 15;
            this.magnitudeAxis.AbsoluteMinimum = -30;
            this.magnitudeAxis.AbsoluteMaximum = 15;
            this.magnitudeAxis.Title = Properties.Resources.MagnitudeWithUnit;
            this.magnitudeAxis.Position = AxisPosition.Left;
            this.magnitudeAxis.MajorGridlineStyle = LineStyle.Solid;
            this.magnitudeAxis.MajorStep = 10;
            this.magnitudeAxis.MinorGridlineStyle = LineStyle.Solid;
            this.magnitudeAxis.MinorStep = 5;
            magnitudeAxis.IsZoomEnabled = false;

            frequencyAxis = new LogarithmicAxis();
            this.frequencyAxis.Minimum = this.mainViewModel.FrequencyLowerBoundary;
            this.frequencyAxis.Maximum = this.mainViewModel.FrequencyUpperBoundary;
            this.frequencyAxis.Title = Properties.Resources.FrequencyWithUnit;
            this.frequencyAxis.Position = AxisPosition.Bottom;
            this.frequencyAxis.MajorGridlineStyle = LineStyle.Solid;
            this.frequencyAxis.MajorStep = 10;
            this.frequencyAxis.MinorGridlineStyle = LineStyle.Solid;
            this.frequencyAxis.MinorStep = 1;
            frequencyAxis.IsZoomEnabled = false;
            // The absolute limits are copied from the visible range, so the frequency axis stays
            // pinned to the configured band.
            this.frequencyAxis.AbsoluteMinimum = this.frequencyAxis.Minimum;
            this.frequencyAxis.AbsoluteMaximum = this.frequencyAxis.Maximum;

            
            this.plotModelOutputMagnitude.Axes.Add(this.frequencyAxis);
            this.plotModelOutputMagnitude.Axes.Add(this.magnitudeAxis);

            // Output series are added in the same order as currentPreset.Outputs, so series i
            // belongs to output i.
            foreach (Output output in currentPreset.Outputs)
            {
                LineSeries series = new LineSeries()
                {
                    Color = OxyColor.FromArgb(output.Color.A, output.Color.R, output.Color.G, output.Color.B),

                };

                this.listOfOutputSeries.Add(series);
                this.plotModelOutputMagnitude.Series.Add(series);
            }

            ///////////// Input Plot

            plotModelInputMagnitude = new PlotModel();
            plotModelInputMagnitude.Background = OxyColors.Transparent;
            plotModelInputMagnitude.PlotAreaBackground = OxyColors.Transparent;

            magnitudeAxis2 = new LinearAxis();
            this.magnitudeAxis2.Minimum = -30;
            this.magnitudeAxis2.Maximum = 15;
            this.magnitudeAxis2.AbsoluteMinimum = -30;
            this.magnitudeAxis2.AbsoluteMaximum = 15;
            this.magnitudeAxis2.Title = Properties.Resources.MagnitudeWithUnit;
            this.magnitudeAxis2.Position = AxisPosition.Left;
            this.magnitudeAxis2.MajorGridlineStyle = LineStyle.Solid;
            this.magnitudeAxis2.MajorStep = 10;
            this.magnitudeAxis2.MinorGridlineStyle = LineStyle.Solid;
            this.magnitudeAxis2.MinorStep = 5;
            magnitudeAxis2.IsZoomEnabled = false;

            frequencyAxis2 = new LogarithmicAxis();
            this.frequencyAxis2.Minimum = this.mainViewModel.FrequencyLowerBoundary;
            this.frequencyAxis2.Maximum = this.mainViewModel.FrequencyUpperBoundary;
            this.frequencyAxis2.AbsoluteMinimum = this.mainViewModel.FrequencyLowerBoundary;
            this.frequencyAxis2.AbsoluteMaximum = this.mainViewModel.FrequencyUpperBoundary;
            this.frequencyAxis2.Title = Properties.Resources.FrequencyWithUnit;
            this.frequencyAxis2.Position = AxisPosition.Bottom;
            this.frequencyAxis2.MajorGridlineStyle = LineStyle.Solid;
            this.frequencyAxis2.MajorStep = 10;
            this.frequencyAxis2.MinorGridlineStyle = LineStyle.Solid;
            this.frequencyAxis2.MinorStep = 1;
            frequencyAxis2.IsZoomEnabled = false;

            this.plotModelInputMagnitude.Axes.Add(this.frequencyAxis2);
            this.plotModelInputMagnitude.Axes.Add(this.magnitudeAxis2);

            // Needs both plot models and all four axes, so it can run only after the input axes
            // exist.
            RefreshPlotModelColors();

            // Input series follow the order of currentPreset.Inputs, like the output series.
            foreach (Input input in currentPreset.Inputs)
            {
                LineSeries series = new LineSeries()
                {
                    Color = OxyColor.FromArgb(input.Color.A, input.Color.R, input.Color.G, input.Color.B)
                };

                this.listOfInputSeries.Add(series);
                this.plotModelInputMagnitude.Series.Add(series);
            }

            foreach (LineSeries series in listOfOutputSeries)
            {
                // Points form a geometric grid from the lower to the upper boundary: with 20,
                // 20000 and a resolution of 1.1 they run 20, 22, 24.2 and so on, about 73 points.
                // The resolution must be greater than 1 for the loop to end.
                for (double i = mainViewModel.FrequencyLowerBoundary; i <= mainViewModel.FrequencyUpperBoundary; i *= mainViewModel.FrequencyResolution)
                {
                    series.Points.Add(new DataPoint(i, 0.0));
                }
            }

            foreach (LineSeries series in listOfInputSeries)
            {
                for (double i = mainViewModel.FrequencyLowerBoundary; i <= mainViewModel.FrequencyUpperBoundary; i *= mainViewModel.FrequencyResolution)
                {
                    series.Points.Add(new DataPoint(i, 0.0));
                }
            }
        }

        /// <summary>
        /// Applies colours from the application resources to both plot models and all four axes:
        /// TextBrush for text, borders and tick lines, and MajorGridLineColor and
        /// MinorGridLineColor for the grid lines.
        /// </summary>
        public override void RefreshPlotModelColors()
        {
            // TextBrush must be a SolidColorBrush and the grid entries must be Color values for
            // these casts to succeed. Alpha is dropped because FromRgb takes only red, green and
            // blue.
            SolidColorBrush tempTextBrush = (SolidColorBrush)Application.Current.Resources["TextBrush"];
            OxyColor oxyColor = OxyColor.FromRgb(tempTextBrush.Color.R, tempTextBrush.Color.G, tempTextBrush.Color.B);
            this.plotModelOutputMagnitude.TextColor = oxyColor;
            this.plotModelOutputMagnitude.PlotAreaBorderColor = oxyColor;
            this.plotModelInputMagnitude.TextColor = oxyColor;
            this.plotModelInputMagnitude.PlotAreaBorderColor = oxyColor;

            magnitudeAxis.TicklineColor = oxyColor;
            magnitudeAxis2.TicklineColor = oxyColor;
            frequencyAxis.TicklineColor = oxyColor;
            frequencyAxis2.TicklineColor = oxyColor;

            System.Windows.Media.Color tempColor = (System.Windows.Media.Color)Application.Current.Resources["MajorGridLineColor"];
            OxyColor oxyColor2 = OxyColor.FromRgb(tempColor.R, tempColor.G, tempColor.B);
            magnitudeAxis.MajorGridlineColor = oxyColor2;
            magnitudeAxis2.MajorGridlineColor = oxyColor2;
            frequencyAxis.MajorGridlineColor = oxyColor2;
            frequencyAxis2.MajorGridlineColor = oxyColor2;

            tempColor = (System.Windows.Media.Color)Application.Current.Resources["MinorGridLineColor"];
            OxyColor oxyColor3 = OxyColor.FromRgb(tempColor.R, tempColor.G, tempColor.B);
            magnitudeAxis.MinorGridlineColor = oxyColor3;
            magnitudeAxis2.MinorGridlineColor = oxyColor3;
            frequencyAxis.MinorGridlineColor = oxyColor3;
            frequencyAxis2.MinorGridlineColor = oxyColor3;

        }

        /// <summary>
        /// Writes a Device element containing DeviceName, CurrentPresetNumber, DataSheetName, one
        /// element per preset from MultiPreset.WriteToDocument, and SamplingRate; readFromDocument
        /// accepts these children in any order.
        /// </summary>
        public override void WriteToDocument(XmlWriter writer)
        {
            writer.WriteStartElement("Device");

            writer.WriteElementString("DeviceName", this.Name.ToString());

            // A null currentPreset throws NullReferenceException here, so a device with no presets
            // cannot be written.
            writer.WriteElementString("CurrentPresetNumber", this.currentPreset.Number.ToString());

            writer.WriteElementString("DataSheetName", multiDataSheet.DeviceType.ToString());

            // Presets are written in list order, which readFromDocument uses to rebuild their
            // numbers.
            foreach (MultiPreset preset in presets)
            {
                preset.WriteToDocument(writer);
            }

            writer.WriteElementString("SamplingRate", this.SamplingRate.ToString());

            writer.WriteEndElement(); // of path "Device"
        }
        /// <summary>
        /// Creates a fresh MultiDevice for the named data sheet and overwrites it from the XML
        /// children of a Device element. An unknown child name, a data sheet type that differs, or
        /// a different sampling rate each throws an Exception with a resource message.
        /// </summary>
        public static new MultiDevice readFromDocument(string name, MainViewModel mainViewModel, XmlReader reader)
        {
            // The new device already has default presets, plots and links, so any element missing
            // from the file keeps its default.
            MultiDevice readDevice = new MultiDevice(name, mainViewModel);
            int currentPresetNumber = 0;

            reader.MoveToContent();

            // The reader may start on the Device start tag, which is consumed here, or already on
            // its first child.
            if (reader.Name == "Device")
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }

            // Reads children until the closing tag or another node named Device.
            while (reader.Name != "Device" && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "DeviceName":
                        readDevice.Name = reader.ReadElementContentAsString();
                        reader.MoveToContent();
                        break;
                    case "CurrentPresetNumber":
                        // The number is kept and the matching preset becomes current once all
                        // presets are read.
                        currentPresetNumber = reader.ReadElementContentAsInt();
                        reader.MoveToContent();
                        break;
                    case "DataSheetName":
                        // Both type names lose the danteString suffix before they are compared, so
                        // a file type "ABC Dante" matches a sheet "ABC". A name shorter than the
                        // suffix makes Substring throw ArgumentOutOfRangeException.
                        string deviceType1 = reader.ReadElementContentAsString();
                        string deviceType2 = readDevice.multiDataSheet.DeviceType;
                        string danteString = " Dante";
                        if (deviceType1.Substring(deviceType1.Length - danteString.Length, danteString.Length) == danteString)
                        {
                            deviceType1 = deviceType1.Substring(0, deviceType1.Length - danteString.Length);
                        }
                        if (deviceType2.Substring(deviceType2.Length - danteString.Length, danteString.Length) == danteString)
                        {
                            deviceType2 = deviceType2.Substring(0, deviceType2.Length - danteString.Length);
                        }
                        if (!deviceType2.Equals(deviceType1))
                        {
                            throw new Exception(Properties.Resources.DeviceTypeDoesNotMatch);
                        }
                        // ReadElementContentAsString has already moved past the element; this only
                        // skips whitespace before the next child.
                        reader.MoveToContent();
                        break;
                    // Consecutive Preset elements replace presets[0], presets[1] and so on in file
                    // order, numbered i + 1. More Preset elements than the data sheet has presets
                    // makes the indexer throw ArgumentOutOfRangeException.
                    case "Preset":
                        int i = 0;
                        while (reader.Name == "Preset")
                        {
                            // Replacing an item through the indexer swaps in the newly read preset
                            // object instead of loading values into the old one.
                            readDevice.presets[i] = MultiPreset.readFromDocument(i + 1, readDevice, reader);
                            reader.MoveToContent();
                            i++;
                        }
                        break;
                    case "SamplingRate":
                        // The stored rate must equal the fresh device's SamplingRate exactly.
                        if (reader.ReadElementContentAsInt() != readDevice.SamplingRate) { throw new Exception(Properties.Resources.SamplingRateDoesNotMatch); }
                        reader.MoveToContent();
                        break;
                    // Any child name not handled above stops reading with an exception naming that
                    // element.
                    default:
                        throw new Exception("Cannot parse:" + reader.Name);
                }
            };

            // A value of 0, which also applies when the element is missing, keeps the
            // constructor's choice of the first preset; 2 makes presets[1] both current and
            // selected.
            if (currentPresetNumber > 0)
            {
                readDevice.currentPreset = readDevice.presets[currentPresetNumber - 1];
                readDevice.selectedPreset = readDevice.presets[currentPresetNumber - 1];
            }

            // Consumes the closing Device tag so the reader is left after this device's element.
            reader.MoveToContent();
            reader.ReadEndElement();

            return readDevice;
        }
    }
}
