using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;

namespace LandeBex.Commands
{
    /// <summary>
    /// Clears every input-to-output link of the current preset. It only acts on a MultiDevice.
    /// </summary>
    public class ResetRoutingMatrixCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public ResetRoutingMatrixCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            // Other device types have no routing matrix here, so the command does nothing for
            // them.
            if (!(mainViewModel.CurrentDevice is MultiDevice))
            {
                return;
            }
            MultiDevice currentDevice = mainViewModel.CurrentDevice as MultiDevice;
            try
            {
                // When every link is already false, only an info box is shown and no messages are
                // sent. An empty matrix counts as already reset.
                if (currentDevice.CurrentPreset.InputOutputLinks.All((row) => { return row.All((b) => { return b.Val == false; }); }))
                {
                    MessageBox.Show(Resources.TheRoutingMatrixHasAlreadyBeenResetted, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (MessageBox.Show(Resources.ResetRoutingMatrix, "", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    currentDevice.IsBusy = true;
                    Message message = new Message(Message.MessageType.controlLEDTimer, false);
                    currentDevice.sendMessage(message);
                    currentDevice.CurrentPreset.ResetInputOutputLinks();
                    message = new Message(Message.MessageType.controlLEDTimer, true);
                    currentDevice.sendMessage(message);
                    mainViewModel.snackbarMessage(Resources.ResetSuccessful, MaterialDesignThemes.Wpf.Enums.SeverityEnum.Default);
                }

            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
            finally
            {
                // This also runs when nothing was reset, so IsBusy is set to false even in the
                // info-only case.
                currentDevice.IsBusy = false;
            }
        }
    }
}
