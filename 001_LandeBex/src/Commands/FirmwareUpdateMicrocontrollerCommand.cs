using LandeBex.Misc;
using LandeBex.Misc.CRC;
using LandeBex.Models;
using LandeBex.ViewModels;
using LibGIS.Net;
using MaterialDesignThemes.Wpf.Enums;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Firmware update command for the microcontroller: reads an Intel HEX file, sends its data
    /// bytes in 256-byte blocks, then sends the total length and a CRC16 to start the update.
    /// </summary>
    public class FirmwareUpdateMicrocontrollerCommand : ICommand
    {
        #region Variables and Properties

        private MainViewModel mainViewModel;
        private Device device;
        private string fileName;
        /// <summary>
        /// This starts as true and keeps whatever the last parameterised call set, so a later call
        /// from the UI (null parameter) reuses that choice.
        /// </summary>
        private bool loadFromPath = true;

        #endregion Variables and Properties

        #region Constructor

        public FirmwareUpdateMicrocontrollerCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        #endregion Constructor

        #region Methods

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return mainViewModel.CurrentDevice != null && !mainViewModel.CurrentDevice.IsBusy;
        }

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
                    fileName = device.DataSheet.UcFirmwarePath;
                }
                else
                {
                    OpenFileDialog openFileDialog =
                        new OpenFileDialog()
                        {
                            Title = "Hex-File",
                            DefaultExt = ".hex",
                            Filter = "Hex-File (.hex)|*.hex"
                        };

                    // Cancelling returns before the progress view is opened; the finally block
                    // still clears IsBusy.
                    if (openFileDialog.ShowDialog() == false)
                        return;

                    fileName = openFileDialog.FileName;
                }

                device.createAndShowProgressView(1);

                await Task.Run(() => firmwareUpdate());

                device.closeProgressView();

                // An Ethernet device needs time to reset and reboot before the refresh (10 s + 10
                // s + 5 s spare). Other links close the old connection instead, and a failing
                // Close is ignored.
                if (device.IsEthernetCommunicator)
                {
                    //10 sec for reset + 10sec for rebooting + 5 extra sec
                    await Task.Delay(25000);
                }
                else
                {
                    try
                    {
                        device.Communicator?.Close();
                    }
                    catch (Exception)
                    { }
                }

                mainViewModel.RefreshDevicesCommand.Execute(new object[] { device, false, false });

                // The success message appears only for a file picked in the dialog.
                if (!loadFromPath)
                    mainViewModel.snackbarMessage(Properties.Resources.uCFirmwareUpdateSuccessful);
            }
            catch (Exception e)
            {
                device.closeProgressView();
                // Within the total firmware update the sequence shows the error and ends.
                if (parameter != null)
                    throw;
                mainViewModel.snackbarMessage(e);
            }
            finally
            {
                device.IsBusy = false;
            }
        }

        /// <summary>
        /// Updates the Microcontroller-firmware of device. Either with it load the defined path or it loads a file over the OpenFileDialog
        /// </summary>
        private void firmwareUpdate()
        {
            device.ProgressIsIndeterminate = true;

            StreamReader reader = new StreamReader(fileName);
            // The line count is only an upper bound for the record array. Records that are not
            // stored leave null slots, which are removed further down.
            int packetCount = File.ReadLines(fileName).Count();
            byte[][] data = new byte[packetCount][];
            int i = 0;
            IntelHex intelHex = new IntelHex();

            while (true)
            {
                IntelHexStructure intelHexStructure = intelHex.ReadLong(reader);

                if (intelHexStructure == null)
                    break;

                //Not neccessary
                if (intelHexStructure.type == 2)
                {
                    packetCount--;
                    continue;
                }

                data[i] = new byte[intelHexStructure.dataLen];
                Array.Copy(intelHexStructure.data, 0, data[i], 0, intelHexStructure.dataLen);
                i++;
            }

            // Remove empty bytearrays
            data = data.Where(a => a != null).ToArray();

            byte[] temp = Combine(data);
            // Blocks are 256 bytes. For example, 1000 data bytes give 4 blocks.
            int packetOutterCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(temp.Length / 256d)));

            device.ProgressIsIndeterminate = false;

            for (int j = 0; j < packetOutterCount; j++)
            {
                int percentage = Convert.ToInt32(((double)j / (double)packetOutterCount) * 100d);
                device.Progress = percentage;

                Message msg;

                msg = new Message(Message.MessageType.saveFirmwareMicrocontroller, new object[] { j },
                                  new object[] { GenerateMessageHelper.generateMessageHelper(temp, j, false) });

                device.sendMessage(msg, false);

                // Newer firmware answers each block and the next send waits for that. Older
                // firmware gets a fixed 100 ms pause per block.
                if (device.FirmwareVersion >= Utils.MessageHelper.FirmwareVersionWithoutTerminationString)
                    device.WaitForAnswer(msg.Number, j);
                else
                    Thread.Sleep(100);
            }

            // clear byte array
            byte[] arrayTemp = new byte[131072];
            Array.Copy(temp, 0, arrayTemp, 0, temp.Length);

            for (int j = temp.Length; j < arrayTemp.Length; j++)
            {
                arrayTemp[j] = 0xFF;
            }

            ushort crc = Crc16.ComputeChecksum(arrayTemp);

            Message msg2 = new Message(Message.MessageType.updateFirmwareMicrocontroller,
                                       new object[] { packetOutterCount * 256, crc });

            device.sendMessage(msg2, false);
        }

        /// <summary>
        /// Combines the given arrays to one single array.
        /// </summary>
        /// <param name="arrays"></param>
        /// <returns></returns>
        private byte[] Combine(params byte[][] arrays)
        {
            // The output is sized to the sum of all input lengths, and each array is copied right
            // after the one before it.
            byte[] rv = new byte[arrays.Sum(a => a.Length)];
            int offset = 0;

            foreach (byte[] array in arrays)
            {
                Buffer.BlockCopy(array, 0, rv, offset, array.Length);
                offset += array.Length;
            }

            return rv;
        }

        void ICommand.Execute(object parameter)
        {
            Execute(null);
        }
        #endregion Methods
    }
}
