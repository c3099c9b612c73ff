using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Toggles admin mode: running it while unlocked locks again without a password; running it
    /// while locked needs the entered password to match.
    /// </summary>
    public class AdminModeLockUnlockCommand : ICommand
    {
        #region Variables and Properties

        private AdminViewModel adminViewModel;

        #endregion Variables and Properties

        #region Constructor

        public AdminModeLockUnlockCommand(AdminViewModel adminViewModel)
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
                if (adminViewModel.MainViewModel.AdminMode)
                    adminViewModel.MainViewModel.AdminMode = false;
                else
                {
                    if (adminViewModel.InsertedAdminPassword == adminViewModel.AdminPassword)
                    {
                        adminViewModel.MainViewModel.AdminMode = true;
                        // The entered password is cleared only after a successful unlock; a wrong
                        // entry stays in the field.
                        adminViewModel.InsertedAdminPassword = "";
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
