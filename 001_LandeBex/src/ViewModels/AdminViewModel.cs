/*
 * Holds the state behind the admin panel: a link to the main view model, the two expected
 * passwords and the passwords the user has typed in. The constructor reuses the main view model's
 * data-sheet command and creates the admin-mode and beam-device-operator lock/unlock commands. It
 * hands each of those commands this instance so they can read and change its properties. The
 * hand-written setters raise PropertyChanged with the property's name so bound controls refresh.
 */
using LandeBex.Commands;
using LandeBex.Views;
using System.ComponentModel;
namespace LandeBex.ViewModels
{
    public class AdminViewModel : INotifyPropertyChanged
    {
        MainViewModel mainViewModel;
        public MainViewModel MainViewModel
        {
            get
            {
                return mainViewModel;
            }
            set
            {
                mainViewModel = value;
                OnPropertyChanged("MainViewModel");
            }
        }

        public ShowDataSheetsCommand ShowDataSheetsCommand { get; set; }
        public AdminModeLockUnlockCommand AdminModeLockUnlockCommand { get; set; }
        public BeamDeviceOperatorLockUnlockCommand BeamDeviceOperatorLockUnlockCommand { get; set; }

        public AdminViewModel(MainViewModel mainViewModel)
        {
            // Assigns the field rather than the property, so no PropertyChanged is raised during
            // construction.
            this.mainViewModel = mainViewModel;
            // Takes the same command instance the main view model holds rather than creating a new
            // one, so both views trigger one command object.
            ShowDataSheetsCommand = mainViewModel.ShowDataSheetsCommand;
            AdminModeLockUnlockCommand = new AdminModeLockUnlockCommand(this);
            BeamDeviceOperatorLockUnlockCommand = new BeamDeviceOperatorLockUnlockCommand(this);
        }

        public string AdminPassword { get; } = "ADMIN_PASSWORD_PLACEHOLDER";
        string insertedAdminPassword;
        public string InsertedAdminPassword
        {
            get
            {
                return insertedAdminPassword;
            }
            set
            {
                insertedAdminPassword = value;
                OnPropertyChanged("InsertedAdminPassword");
            }
        }
        public string BeamDeviceOperatorPassword { get; } = "OPERATOR_PASSWORD_PLACEHOLDER";
        string insertedBeamDeviceOperatorPassword;
        public string InsertedBeamDeviceOperatorPassword
        {
            get
            {
                return insertedBeamDeviceOperatorPassword;
            }
            set
            {
                insertedBeamDeviceOperatorPassword = value;
                OnPropertyChanged("InsertedBeamDeviceOperatorPassword");
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; otherwise nothing
        /// happens.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
