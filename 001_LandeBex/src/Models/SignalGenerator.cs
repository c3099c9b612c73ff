using LandeBex.Properties;
using LandeBex.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LandeBex.Models
{
    /// <summary>
    /// Class describing the SignalGenerator
    /// </summary>
    public class SignalGenerator : INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Field for Volume
        /// </summary>
        private int volume = -80;

        /// <summary>
        /// Volume of the Sinus-Signal in dB
        /// </summary>
        public int Volume
        {
            get { return volume; }
            set {
                // Only the upper bound is checked; any negative dB value is accepted.
                if (value > 0)
                    throw new ArgumentException(String.Format(Resources.MaxExceptionString, 0) + " dB.");
                volume = value;
                OnPropertyChanged("Volume");
                // Converts dB to a linear amplitude as 10^(dB/20): -80 dB gives 0.0001, -6 dB
                // about 0.501, and 0 dB gives 1.
                var msg = new Message(Message.MessageType.changeLevelOfSignalGenerator, null, new object[] { Math.Pow(10, Convert.ToDouble(volume) / 20) });
                // Like Activated, this setter only sends when a current device is selected.
                if (parent.CurrentDevice != null)
                    parent.CurrentDevice.sendMessage(msg);
            }
        }

        /// <summary>
        /// Field for Activated
        /// </summary>
        private bool activated;

        /// <summary>
        /// activated / deactivated
        /// </summary>
        public bool Activated
        {
            get { return activated; }
            set {
                activated = value;
                OnPropertyChanged("Activated");
                if (parent.CurrentDevice != null)
                {
                    // The device takes a mute flag, so the sent value is the inverse of Activated.
                    var msg = new Message(Message.MessageType.changeSignalGeneratorMute, null, new object[] { !activated });
                    parent.CurrentDevice.sendMessage(msg);
                }
            }
        }

        /// <summary>
        /// Field for CurrentSignalMode
        /// </summary>
        private SignalMode currentSignalMode;
        /// <summary>
        /// Current SignalMode
        /// </summary>
        public SignalMode CurrentSignalMode
        {
            get { return currentSignalMode; }
            set {
                currentSignalMode = value;
                OnPropertyChanged("CurrentSignalMode");
                // The number sent comes from the static type-based mapping in SignalMode, not from
                // the position of the mode in SignalModes.
                Message msg = new Message(Message.MessageType.changeSignalGeneratorMode, new object[] {}, new object[] { SignalMode.getNumberOfSignalMode(currentSignalMode) });
                // The message is only sent when a current device is set.
                if (parent.CurrentDevice != null)
                    parent.CurrentDevice.sendMessage(msg);
            }
        }

        /// <summary>
        /// Mode of SignalGenerator
        /// </summary>
        private List<SignalMode> signalModes = new List<SignalMode>();

        /// <summary>
        /// Modes of SignalGenerator
        /// </summary>
        public List<SignalMode> SignalModes
        {
            get { return signalModes; }
        }

        /// <summary>
        /// Field for Parent
        /// </summary>
        private MainViewModel parent;

        /// <summary>
        /// MainViewModel parent
        /// </summary>
        public MainViewModel Parent
        {
            get { return parent; }
            set {
                parent = value;
                OnPropertyChanged("Parent");
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SignalGenerator(MainViewModel mainViewModel)
        {
            // Parent must be set before the modes are built, because they reach the device through
            // it.
            parent = mainViewModel;
            // add all modes:
            signalModes.Add(new SinusGenerator(this));
            signalModes.Add(new NoiseGenerator(this));
            signalModes.Add(new PinkNoiseGenerator(this));
            // The initial mode is assigned to the field directly, so no message goes to the device
            // during construction.
            currentSignalMode = signalModes[0];
        }
        #endregion

        #region functions
        /// <summary>
        /// returns number of signal mode by signal mode
        /// </summary>
        /// <param name="signalMode"></param>
        /// <returns></returns>
        public int getNumberOfSignalMode(SignalMode signalMode)
        {
            // Returns -1 for a mode that is not in this list; it can differ from
            // SignalMode.getNumberOfSignalMode if the list order changes.
            return SignalModes.IndexOf(signalMode);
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
