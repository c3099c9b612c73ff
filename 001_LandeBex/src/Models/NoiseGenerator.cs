using LandeBex.Properties;
using System;
using System.ComponentModel;

namespace LandeBex.Models
{
    /// <summary>
    /// Class describing the NoiseGenerator
    /// </summary>
    public class NoiseGenerator : SignalMode, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for type.
        /// </summary>
        protected Enums.NoiseTypeEnum type;

        /// <summary>
        /// type of noise
        /// </summary>
        public Enums.NoiseTypeEnum Type
        {
            get { return type; }
            set {
                // Setting Type only notifies the UI; it sends no message to the device.
                type = value;
                OnPropertyChanged("Type");
            }
        }

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public NoiseGenerator(SignalGenerator signalGenerator) : base(signalGenerator)
        {
            // The display name is localised; identify the mode by its type, not by this name.
            name = Resources.Noise;
        }
        #endregion
    }
}
