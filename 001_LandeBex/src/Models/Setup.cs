using LandeBex.Properties;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LandeBex.Models
{
    /// <summary>
    /// the whole setup
    /// </summary>
    [Serializable]
    public class Setup : INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Backing field for devices
        /// </summary>
        private ObservableCollection<Device> devices = new ObservableCollection<Device>();
        /// <summary>
        /// a list of connected devices
        /// </summary>
        public ObservableCollection<Device> Devices
        {
            get { return devices; }
            set
            {
                // Replacing the collection loses any handlers that were attached to the old
                // collection.
                devices = value;
                OnPropertyChanged("Devices");
            }
        }

        /// <summary>
        /// the currently inspected device
        /// </summary>
        private Device currentDevice;

        /// <summary>
        /// Field for LandeBexFolder
        /// </summary>
        private static string landebexFolder;

        /// <summary>
        /// the currently inspected device
        /// </summary>
        public Device CurrentDevice
        {
            get { return currentDevice; }
            set
            {
                // unselect device
                if (currentDevice != null)
                {
                    // A failure while hiding the old device's progress view is ignored so the
                    // selection can still change.
                    try
                    {
                        currentDevice.hideProgressView();
                    }
                    catch (Exception)
                    { }
                }
                // set device
                currentDevice = value;
                // The notification is raised between hiding the old view and showing the new one,
                // so handlers already see the new device.
                OnPropertyChanged("CurrentDevice");
                // select device
                if (currentDevice != null)
                {
                    try
                    {
                        // Errors while showing the progress view are ignored; the selection stays
                        // in effect even if the view did not appear.
                        currentDevice.setProgressViewVisible();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// path of the folder, which contains all presets
        /// </summary>
        public static string LandeBexFolder
        {
            // The folder is static and shared by all Setup instances; each new Setup overwrites
            // it.
            get { return Setup.landebexFolder; }
            set { Setup.landebexFolder = value; }
        }
        #endregion

        #region constructors
        public Setup()
        {
            // Points at the folder of the entry executable, always ending in a backslash so file
            // names can be appended directly.
            landebexFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\";
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Event PropertyChanged
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method OnPropertyChanged
        /// Every property that can be changed and the user later can see this, must call this method
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
