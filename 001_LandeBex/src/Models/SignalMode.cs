using LandeBex.Properties;
using System;
using System.ComponentModel;

namespace LandeBex.Models
{
    /// <summary>
    /// Class describing the SignalMode
    /// </summary>
    public class SignalMode : INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Backing Field for Name
        /// </summary>
        protected string name;

        /// <summary>
        /// Name of SignalMode
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// SignalGenerator
        /// </summary>
        protected SignalGenerator parent;
        #endregion
        #region functions
        /// <summary>
        /// Convert SignalMode to int, which corresponds to SignalMode order in frontend
        /// </summary>
        /// <param name="signalMode"></param>
        /// <returns></returns>
        public static int getNumberOfSignalMode(SignalMode signalMode)
        {
            // These numbers are sent to the device as the mode index. Any subclass not listed
            // here, including MLSGenerator, maps to 3.
            if (signalMode is SinusGenerator)
                return 0;
            else if (signalMode is NoiseGenerator)
                return 1;
            else if (signalMode is PinkNoiseGenerator)
                return 2;
            else // MLS
                return 3;
        }
        #endregion
        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SignalMode(SignalGenerator signalGenerator)
        {
            // Subclasses reach the device through parent.Parent.CurrentDevice, so this must not be
            // null when their properties are set.
            this.parent = signalGenerator;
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
