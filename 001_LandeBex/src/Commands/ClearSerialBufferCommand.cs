using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Discards what waits in the receive and send buffers of the current device's serial port,
    /// so leftover bytes of a broken exchange do not spoil the next answer.
    /// </summary>
    public class ClearSerialBufferCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public ClearSerialBufferCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return (mainViewModel.CurrentDevice?.Communicator as SerialCommunicator)?.SerialPort?.IsOpen == true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            try
            {
                SerialCommunicator serialCommunicator = mainViewModel.CurrentDevice.Communicator as SerialCommunicator;
                serialCommunicator.SerialPort.DiscardInBuffer();
                serialCommunicator.SerialPort.DiscardOutBuffer();
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
