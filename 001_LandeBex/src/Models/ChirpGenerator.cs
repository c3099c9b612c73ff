namespace LandeBex.Models
{
    public class ChirpGenerator : SignalMode
    {
        /// <summary>
        /// Differs from its base only in the display name.
        /// </summary>
        public ChirpGenerator(SignalGenerator signalGenerator)
            : base(signalGenerator)
        {
            this.name = "Chirp";
        }
    }
}
