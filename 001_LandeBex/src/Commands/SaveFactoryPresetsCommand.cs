using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace LandeBex.Commands
{
    /// <summary>
    /// Reads presets from a .device XML file and writes every preset into a multi device. The file
    /// is either the data sheet's path or one the user picks.
    /// </summary>
    public class SaveFactoryPresetsCommand : ICommand
    {
        private MainViewModel mainViewModel;
        private MultiDevice readMultiDevice;
        private Device device;
        private string fileName;
        private bool loadFromPath = true;

        public SaveFactoryPresetsCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice != null && !mainViewModel.CurrentDevice.IsBusy;
        }

        /// <summary>
        /// The ICommand entry always passes null, so a bound call uses the current device and keeps
        /// loadFromPath from the previous call.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            Execute(null);
        }
        /// <summary>
        /// parameter[0] is the Device and parameter[1] must convert to bool for loadFromPath. A
        /// null array means the current device.
        /// </summary>
        public async Task Execute(object[] parameter)
        {
            try
            {
                if (parameter == null)
                {
                    device = mainViewModel.CurrentDevice;
                }
                else
                {
                    device = parameter[0] as Device;
                    loadFromPath = Convert.ToBoolean(parameter[1]);
                }
                device.IsBusy = true;
                if (loadFromPath)
                {
                    fileName = device.DataSheet.FactoryPresetsPath;
                }
                else
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.DefaultExt = ".device";
                    openFileDialog.Filter = "Device (.device)|*.device";
                    if (openFileDialog.ShowDialog() == false)
                    {
                        // The finally block still runs after this return and closes the progress
                        // view.
                        device.IsBusy = false;
                        return;
                    }
                    fileName = openFileDialog.FileName;
                }
                using (XmlReader reader = XmlReader.Create(fileName))
                {
                    // The first node must be a Version processing instruction with value "1.1".
                    // Anything else throws and ends in the ErrorLoadDevice snackbar, or within the
                    // total firmware update in the sequence's error.
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.ProcessingInstruction && reader.Name == "Version")
                    {
                        if (reader.Value != "1.1")
                        {
                            throw new Exception(Properties.Resources.FileVersionDoesNotMatch);
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                    reader.GetAttribute("Version");
                    // Sending is off while the file is parsed, so building readMultiDevice sends
                    // nothing to the device.
                    device.SendMessagesActivated = false;
                    try
                    {
                        readMultiDevice = MultiDevice.readFromDocument(device.DataSheet.DeviceType, mainViewModel, reader);
                    }
                    finally
                    {
                        device.SendMessagesActivated = true;
                    }
                }
                device.createAndShowProgressView(6);
                // The transfer runs on a worker thread, and device.Progress is set from there.
                await Task.Run(() => saveFactoryPresetsToDevice());
                if (!mainViewModel.AdminMode && !device.FirmwareUpdateNotFinished)
                {
                    MessageBox.Show(Properties.Resources.LoadingSuccessful, "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception)
            {
                // Within the total firmware update the sequence shows the error and ends.
                if (parameter != null)
                    throw;
                mainViewModel.snackbarMessage(Properties.Resources.ErrorLoadDevice, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Error);
            }
            finally
            {
                device.closeProgressView();
                device.IsBusy = false;
            }
        }
        public void saveFactoryPresetsToDevice()
        {
            // A device that is not a MultiDevice returns here without sending anything, and the
            // caller still shows the success box.
            if (!(device is MultiDevice)) return;
            device = device as MultiDevice;
            var message = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
            device.sendMessage(message);
            foreach (var preset in readMultiDevice.Presets)
            {
                // Progress is preset number over preset count, for example preset 3 of 6 gives 50.
                var progress = Convert.ToInt32(((double)preset.Number / (readMultiDevice.Presets.Count)) * 100);
                device.Progress = progress;
                PresetMetaWrapper presetMetaWrapper = new PresetMetaWrapper(readMultiDevice.NumberOfInputs, readMultiDevice.NumberOfOutputs);
                presetMetaWrapper.fromPreset(preset);
                var arr = presetMetaWrapper.toBytes();
                // The data goes in 256-byte chunks with i as the chunk index. For example, 600
                // bytes give 3 messages.
                int numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(arr.Count() / 256d)));
                for (int i = 0; i < numberOfMessages; i++)
                {
                    message = new Message(Message.MessageType.savePresetMeta, new object[] { preset.Number, i, true }, new object[] { GenerateMessageHelper.generateMessageHelper(arr, i, true) });
                    device.sendMessage(message);
                }
                // For each preset the meta goes first, then the preset data, then the FIR
                // coefficients of every input and output.
                PresetWrapper presetWrapper = new PresetWrapper(readMultiDevice.NumberOfInputs, readMultiDevice.NumberOfOutputs);
                presetWrapper.fromPreset(preset);
                arr = presetWrapper.toBytes();
                numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(arr.Count() / 256d)));
                for (int i = 0; i < numberOfMessages; i++)
                {
                    message = new Message(Message.MessageType.savePreset, new object[] { preset.Number, i, true }, new object[] { GenerateMessageHelper.generateMessageHelper(arr, i, true) });
                    device.sendMessage(message);
                }
                foreach (Input input in preset.Inputs)
                {
                    input.Equalizer.sendFIRMessage(preset.Number, true, device);
                }
                foreach (Output output in preset.Outputs)
                {
                    output.Equalizer.sendFIRMessage(preset.Number, true, device);
                }
            }
            // The LED timer is switched on again only for a file the user picked. A load from the
            // data sheet path leaves it as it is.
            if (!loadFromPath)
            {
                message = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]);
                device.sendMessage(message);
            }
        }
    }
}
