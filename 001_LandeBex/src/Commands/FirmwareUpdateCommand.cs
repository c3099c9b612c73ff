using LandeBex.Models;
using LandeBex.Utils;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Firmware update command for the signal processor: reads a byte-count file and a hex
    /// transmit-buffer file, then sends them to the device in numbered packets.
    /// </summary>
    public class FirmwareUpdateCommand : ICommand
    {
        private MainViewModel mainViewModel;
        private Device device;
        private string numBytesPath;
        private string txBufferPath;

        public FirmwareUpdateCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice != null && !mainViewModel.CurrentDevice.IsBusy;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// A null parameter means the UI started it, so the current device is used and the file
        /// dialogs are shown. Otherwise parameter[0] is the device and parameter[1] says whether to
        /// take the paths from its data sheet.
        /// </summary>
        public async Task Execute(object[] parameter)
        {
            try
            {
                bool loadFromPath = false;

                if (parameter == null)
                {
                    device = mainViewModel.CurrentDevice;

                    // The LED timer is paused only for UI-started updates, and the finally block
                    // turns it back on under the same null check.
                    Message msg = new Message(Message.MessageType.controlLEDTimer, new object[] { false });
                    device.sendMessage(msg);
                }
                else
                {
                    device = parameter[0] as Device;
                    loadFromPath = Convert.ToBoolean(parameter[1]);
                }

                // Busy is set before any dialog opens, so CanExecute turns false and a second
                // update cannot start while this one runs.
                device.IsBusy = true;

                if (loadFromPath)
                {
                    numBytesPath = device.DataSheet.DSPFirmwareNumBytesPath;
                    txBufferPath = device.DataSheet.DSPFirmwareTxBufferPath;
                }
                else
                {
                    OpenFileDialog loadOpenFileDialog =
                        new OpenFileDialog()
                        {
                            Title = "NumBytes-File",
                            DefaultExt = ".dat",
                            Filter = "NumBytes-File (.dat)|*.dat"
                        };

                    switch (loadOpenFileDialog.ShowDialog())
                    {
                        case true:

                            StreamReader numBytesFileReader = new StreamReader(loadOpenFileDialog.FileName);
                            break;

                        default:

                            // Cancelling the first dialog returns at once, but the finally block
                            // still clears IsBusy and closes the progress view.
                            return;
                    }

                    OpenFileDialog txBufferOpenFileDialog =
                    new OpenFileDialog()
                    {
                        Title = "TxBuffer-File",
                        DefaultExt = ".dat",
                        Filter = "TxBuffer-File (.dat)|*.dat"
                    };

                    switch (txBufferOpenFileDialog.ShowDialog())
                    {
                        case true:

                            StreamReader txBufferFileReader = new StreamReader(txBufferOpenFileDialog.FileName);
                            break;

                        default:
                            device.IsBusy = false;
                            return;
                    }

                    numBytesPath = loadOpenFileDialog.FileName;
                    txBufferPath = txBufferOpenFileDialog.FileName;
                }

                device.createAndShowProgressView(0);

                // The transfer runs off the UI thread so the progress view can redraw while
                // packets are sent.
                await Task.Run(() => updateDspFirmware());

                // The success message is left out in admin mode, and also when the device reports
                // the update as not finished.
                if (!mainViewModel.AdminMode && !device.FirmwareUpdateNotFinished)
                    mainViewModel.snackbarMessage(Properties.Resources.DspFirmwareUpdateSuccessful);
            }
            catch (Exception e)
            {
                // Within the total firmware update the sequence shows the error and ends.
                if (parameter != null)
                    throw;
                mainViewModel.snackbarMessage(e);
            }
            finally
            {
                device.closeProgressView();
                device.IsBusy = false;

                if (parameter == null)
                {
                    Message msg = new Message(Message.MessageType.controlLEDTimer, new object[] { true });
                    device.sendMessage(msg);
                }
            }
        }

        /// <summary>
        /// Updates the Dsp-firmware of device. Either with it load the defined path or it loads a file over the OpenFileDialog
        /// </summary>
        private void updateDspFirmware()
        {
            device.ProgressIsIndeterminate = true;

            // The byte-count file is a list of integers split by commas or line breaks. Empty
            // pieces are dropped, so a trailing comma or a blank line adds no zero entry.
            string[] splits = File.ReadAllText(numBytesPath).Split(new char[] { ',', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            object[] splitedNumber = new object[splits.Length];

            int i = 0;

            foreach (string sp in splits)
            {
                splitedNumber[i] = Convert.ToInt32(sp);
                i++;
            }

            List<string> splittedTxBuffer = new List<string>();

            foreach (string line in File.ReadLines(txBufferPath))
            {
                string[] splittedString = line.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string s in splittedString)
                {
                    // Only tokens starting with "0x" count. Each adds its digits without the
                    // prefix, so "0x1F, 0xA0" gives "1FA0".
                    if (s.StartsWith("0x"))
                        splittedTxBuffer.Add(s.Substring(2));
                }
            }

            string value = "";

            foreach (string hexNumber in splittedTxBuffer)
            {
                value += hexNumber;
            }

            // The byte-count list goes out first, headed by its own length, and the data packets
            // follow.
            Message numBytesMsg = new Message(Message.MessageType.firmwareUpdateNumBytes, new object[] { splitedNumber.Length }, splitedNumber);
            device.sendMessage(numBytesMsg, false);

            // Newer firmware acknowledges each packet and the next send waits for that. Older
            // firmware has no reply, so a fixed 50 ms pause paces the sends.
            if (device.FirmwareVersion >= MessageHelper.FirmwareVersionWithoutTerminationString)
                device.WaitForAnswer(0);
            else
                Thread.Sleep(50);

            // One packet holds 256 hex tokens. For example, 600 tokens give ceil(600 / 256) = 3
            // packets.
            int packetCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(splittedTxBuffer.Count / 256d)));

            device.ProgressIsIndeterminate = false;

            for (int j = 0; j < packetCount; j++)
            {
                // Progress is taken before each send, so it runs from 0 up to
                // (packetCount-1)/packetCount and never reaches 100 here.
                int percentage = Convert.ToInt32(((double)j / (double)packetCount) * 100d);
                device.Progress = percentage;

                Message msg;

                // Each packet is 512 hex characters, which is 256 two-digit tokens taken from the
                // joined string.
                if (j != packetCount - 1)
                    msg = new Message(Message.MessageType.firmwareUpdate, new object[] { j }, new object[] { value.Substring((j * 512), 512) });
                else
                {
                    int tempCounter = value.Length - (j * 512);
                    // The last packet is padded with '0' to a full 512 characters. In the
                    // 600-token example, 1200 - 1024 = 176 characters are followed by 336 zeros.
                    string temp = value.Substring((j * 512), tempCounter).PadRight(512, '0');
                    msg = new Message(Message.MessageType.firmwareUpdate, new object[] { j }, new object[] { temp });
                }

                device.sendMessage(msg, false);

                if (device.FirmwareVersion >= MessageHelper.FirmwareVersionWithoutTerminationString)
                    device.WaitForAnswer(j);
                else
                    Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The ICommand entry point always runs the UI-started path with the dialogs.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            Execute(null);
        }
    }
}
