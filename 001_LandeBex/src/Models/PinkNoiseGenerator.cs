using LandeBex.Properties;

namespace LandeBex.Models
{
    /// <summary>
    /// Class describing the PinkNoiseGenerator
    /// </summary>
    public class PinkNoiseGenerator : SignalMode
    {
        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public PinkNoiseGenerator(SignalGenerator signalGenerator) : base(signalGenerator)
        {
           // The display name comes from localised resources, so it is not a stable key for
           // matching.
           name = Resources.PinkNoise;
        }
        #endregion
    }
}
