namespace LandeBex.Models
{
    /// <summary>
    /// Class describing the MLS
    /// </summary>
    public class MLSGenerator : SignalMode
    {
        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public MLSGenerator(SignalGenerator signalGenerator) : base(signalGenerator)
        {
            // This mode is not added to SignalGenerator.SignalModes, but getNumberOfSignalMode
            // still maps it to 3.
            name = "MLS";
        }
        #endregion
    }
}
