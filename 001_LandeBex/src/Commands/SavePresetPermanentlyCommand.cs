using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Stores the current preset of a multi or beam device permanently and records the save time.
    /// </summary>
    [Serializable]
    public class SavePresetPermanentlyCommand : ICommand
    {
        private MainViewModel mainViewModel;
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public SavePresetPermanentlyCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice != null && !mainViewModel.CurrentDevice.IsBusy;
        }
        /// <summary>Converts a structure to a byte array.</summary>
        /// <typeparam name="T">Type of the structure.</typeparam>
        /// <param name="msg">The message.</param>
        /// <returns>Byte array.</returns>
        public static byte[] SerializeMessage<T>(T msg) where T : struct
        {
            return SerializeHelper.SerializeMessage(msg);
        }

        public async void Execute(object parameter)
        {
            Device device = null;
            try
            {
                if (parameter == null)
                {
                    device = mainViewModel.CurrentDevice;
                }
                else
                {
                    device = parameter as Device;
                }
                device.IsBusy = true;
                // The view is indeterminate because this command reports no progress values.
                device.ProgressIsIndeterminate = true;
                device.createAndShowProgressView(9);
                await Task.Run(() =>
                {
                    // A device that is neither multi nor beam does nothing inside the task.
                    if (device is MultiDevice)
                    {

                        var myMultiDevice = device as MultiDevice;
                        // The modification date is refreshed before the meta is serialized, so the
                        // stored meta carries the new date.
                        myMultiDevice.CurrentPreset.RefreshModificationDate();
                        var message = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                        myMultiDevice.sendMessage(message);
                        // A multi device gets the savePresetPermanently message first and then
                        // only meta and FIR data. The beam branch below also sends the preset
                        // data, but sends no savePresetPermanently message.
                        message = new Message(Message.MessageType.savePresetPermanently, new object[0], new object[0]);
                        myMultiDevice.sendMessage(message);
                        PresetMetaWrapper presetMetaWrapper = new PresetMetaWrapper(myMultiDevice.NumberOfInputs, myMultiDevice.NumberOfOutputs);
                        presetMetaWrapper.fromPreset(myMultiDevice.CurrentPreset);
                        var arr = presetMetaWrapper.toBytes();
                        // The data goes in 256-byte chunks, so for example 513 bytes give 3
                        // messages.
                        var numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(arr.Length / 256d)));
                        for (int i = 0; i < numberOfMessages; i++)
                        {
                            message = new Message(Message.MessageType.savePresetMeta, new object[] { myMultiDevice.CurrentPreset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(arr, i, true) });
                            myMultiDevice.sendMessage(message);
                        }
                        foreach (Input input in myMultiDevice.CurrentPreset.Inputs)
                        {
                            input.Equalizer.sendFIRMessage(myMultiDevice.CurrentPreset.Number, false);
                        }
                        foreach (Output output in myMultiDevice.CurrentPreset.Outputs)
                        {
                            output.Equalizer.sendFIRMessage(myMultiDevice.CurrentPreset.Number, false);
                        }
                        // SaveDate is set only after every message is sent, so it marks a finished
                        // save.
                        myMultiDevice.SaveDate = DateTime.Now;
                        myMultiDevice.updateConnectionStatus();
                        message = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]);
                        myMultiDevice.sendMessage(message);
                        return;
                    }
                    if (device is BeamDevice)
                    {
                        var myBeamDevice = device as BeamDevice;
                        myBeamDevice.CurrentPreset.RefreshModificationDate();
                        var message = new Message(Message.MessageType.controlLEDTimer, new object[] { false }, new object[0]);
                        myBeamDevice.sendMessage(message);
                        BeamPresetMetaWrapper presetMetaWrapper = new BeamPresetMetaWrapper(myBeamDevice.NumberOfInputs);
                        presetMetaWrapper.fromPreset(myBeamDevice.CurrentPreset);
                        var arr = presetMetaWrapper.toBytes();
                        var numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(arr.Length / 256d)));
                        for (int i = 0; i < numberOfMessages; i++)
                        {
                            message = new Message(Message.MessageType.savePresetMeta, new object[] { myBeamDevice.CurrentPreset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(arr, i, true) });
                            myBeamDevice.sendMessage(message);
                        }
                        BeamPresetWrapper presetWrapper = new BeamPresetWrapper(myBeamDevice.NumberOfInputs, myBeamDevice.NumberOfOutputs);
                        presetWrapper.fromPreset(myBeamDevice.CurrentPreset);
                        arr = presetWrapper.toBytes();
                        numberOfMessages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(arr.Length / 256d)));
                        for (int i = 0; i < numberOfMessages; i++)
                        {
                            message = new Message(Message.MessageType.savePreset, new object[] { myBeamDevice.CurrentPreset.Number, i }, new object[] { GenerateMessageHelper.generateMessageHelper(arr, i, true) });
                            myBeamDevice.sendMessage(message);
                        }
                        foreach (Input input in myBeamDevice.CurrentPreset.Inputs)
                        {
                            input.Equalizer.sendFIRMessage(myBeamDevice.CurrentPreset.Number, false);
                        }
                        foreach (Output output in myBeamDevice.CurrentPreset.Outputs)
                        {
                            output.Equalizer.sendFIRMessage(myBeamDevice.CurrentPreset.Number, false);
                        }
                        myBeamDevice.SaveDate = DateTime.Now;
                        myBeamDevice.updateConnectionStatus();
                        message = new Message(Message.MessageType.controlLEDTimer, new object[] { true }, new object[0]);
                        myBeamDevice.sendMessage(message);
                    }
                });
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
            finally
            {
                // This runs even on an exception, so the view never stays open and IsBusy is
                // always cleared.
                device.closeProgressView();
                device.IsBusy = false;
            }
        }
    }
}
