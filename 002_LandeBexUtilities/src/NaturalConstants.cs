namespace LandeBex.Utilities
{
    /// <summary>
    /// Fundamental physical constants that have in nature values that are referenced multiple times in code.
    /// </summary>
    public static class NaturalConstants
    {
        /// <summary>
        /// 0 °C in Kelvin
        /// </summary>
        public static double T0 = 273.15D;
        /// <summary>
        /// Triple point of water in Kelvin
        /// </summary>
        public static double T01 = T0 + 0.01;
        /// <summary>
        /// pressure in atmosphere at sea level
        /// </summary>
        public static double pr = 101325; //Pa
        /// <summary>
        /// speed of sound in air at 20°C with 50% humidity
        /// </summary>
        public static double SpeedOfSound = 343; // m/s at 20 °C with 50% humidity

    }
}
