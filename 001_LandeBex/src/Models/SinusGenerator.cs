using LandeBex.Properties;
using System;

namespace LandeBex.Models
{
    /// <summary>
    /// Class describing the SinusGenerator
    /// </summary>
    public class SinusGenerator : SignalMode
    {
        #region properties
        /// <summary>
        /// Field for Frequency
        /// </summary>
        private int frequency = 1000;

        /// <summary>
        /// Frequency of the Sinus-Signal in Hz
        /// </summary>
        public int Frequency
        {
            get { return frequency; }
            set {
                // The accepted range is 20 to 20000 Hz inclusive. Out-of-range values throw before
                // the field changes.
                int upperLimit = 20000;
                int lowerLimit = 20;
                if (value < lowerLimit) throw new ArgumentException(String.Format(Resources.FrequencyMinExceptionString, lowerLimit));
                if (value > upperLimit) throw new ArgumentException(String.Format(Resources.FrequencyMaxExceptionString, upperLimit));
                frequency = value;
                OnPropertyChanged("Frequency");
                // With no device connected, the new frequency is stored but not sent.
                if (parent.Parent.CurrentDevice != null)
                {
                    // The frequency is sent normalised to Nyquist as 2·f/fs: 1000 Hz at 48000 Hz
                    // gives about 0.0417. Parameter slot 0 selects the frequency of this mode.
                    var msg = new Message(Message.MessageType.changeSignalGeneratorParameter, new object[] { SignalMode.getNumberOfSignalMode(this), 0 }, new object[] { 2 * Convert.ToDouble(frequency) / Convert.ToDouble(parent.Parent.CurrentDevice.SamplingRate) });
                    parent.Parent.CurrentDevice.sendMessage(msg);
                }
                
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SinusGenerator(SignalGenerator signalGenerator) : base(signalGenerator)
        {
            name = "Sinus";
        }
        #endregion
    }
}
