using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Toggles beam-device-operator mode: running it while unlocked locks again without a
    /// password; running it while locked needs the entered password to match.
    /// </summary>
    public class BeamDeviceOperatorLockUnlockCommand : ICommand
    {
        #region Variables and Properties

        private AdminViewModel adminViewModel;

        #endregion Variables and Properties

        #region Constructor

        public BeamDeviceOperatorLockUnlockCommand(AdminViewModel adminViewModel)
        {
            this.adminViewModel = adminViewModel;
        }

        #endregion Constructor

        #region Methods

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            try
            {
                if (adminViewModel.MainViewModel.BeamDeviceOperator)
                    adminViewModel.MainViewModel.BeamDeviceOperator = false;
                else
                {
                    if (adminViewModel.InsertedBeamDeviceOperatorPassword == adminViewModel.BeamDeviceOperatorPassword)
                    {
                        adminViewModel.MainViewModel.BeamDeviceOperator = true;
                        // The entered password is cleared only after a successful unlock; a wrong
                        // entry stays in the field.
                        adminViewModel.InsertedBeamDeviceOperatorPassword = "";
                    }
                    else
                        MessageBox.Show(Properties.Resources.WrongPassword + "!", "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception e)
            {
                adminViewModel.MainViewModel.snackbarMessage(e);
            }
        }

        #endregion Methods
    }
}
