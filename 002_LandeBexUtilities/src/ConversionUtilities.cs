using System;

namespace LandeBex.Utilities
{
    //unwraps angles in radians and degrees
    internal class ConversionUtilities
    {
        /// <summary>
        /// This changes p in place and also returns it. Each step between neighbours is mapped into
        /// [-π, π] and the correction is accumulated. For example, {3.0, -3.0} has a step of -6.0,
        /// which maps to 0.283, so p[1] becomes 3.283. p must hold at least one element, because
        /// correction[0] is written.
        /// </summary>
        private double[] unwrapRadians(double[] p)
        {
            //define a zero matrix
            int n = p.Length;
            double[] dp_rad = new double[n];
            double[] dps_rad = new double[n];
            double[] ddps_rad = new double[n];
            double[] correction = new double[n];
            // Steps smaller than π in magnitude are left uncorrected.
            double limit = Math.PI;
            // initialize
            for (int i = 0; i < n - 1; ++i) { dp_rad[i] = p[i + 1] - p[i]; }
            // go for corrected locations.
            for (int i = 0; i < n - 1; ++i) { dps_rad[i] = dp_rad[i] + Math.PI - (Math.Floor((dp_rad[i] + Math.PI) / (2 * Math.PI)) * 2 * Math.PI) - Math.PI; }
            // deal with wrapped edge cases  
            for (int i = 0; i < n - 1; ++i) { if ((dps_rad[i] == -Math.PI) && (dp_rad[i] > 0)) { dps_rad[i] = Math.PI; } }
            // calculate correction
            for (int i = 0; i < n - 1; ++i) { ddps_rad[i] = dps_rad[i] - dp_rad[i]; }
            // deal with small changes
            for (int i = 0; i < n - 1; ++i) { if (Math.Abs(dp_rad[i]) < limit) { ddps_rad[i] = 0; } }
            // calculate cumulative correction
            correction[0] = ddps_rad[0];
            // Corrections are cumulative: each jump shifts every later sample, not just the next
            // one.
            for (int i = 1; i < n - 1; ++i) { correction[i] = correction[i - 1] + ddps_rad[i]; }
            // add in corrections
            for (int i = 1; i < n; ++i) { p[i] = p[i] + correction[i - 1]; }
            return p;
        }

        /// <summary>
        /// This follows the same steps as unwrapRadians but wraps into [-180, 180] with a 360
        /// period. The small-change limit is still π, not 180.
        /// </summary>
        private double[] unwrapDegree(double[] p)
        {
            //define a zero matrix
            int n = p.Length;
            double[] dp_rad = new double[n];
            double[] dps_rad = new double[n];
            double[] ddps_rad = new double[n];
            double[] correction = new double[n];
            double limit = Math.PI;
            // initialize
            for (int i = 0; i < n - 1; ++i) { dp_rad[i] = p[i + 1] - p[i]; }
            // go for corrected locations.
            for (int i = 0; i < n - 1; ++i) { dps_rad[i] = dp_rad[i] + 180 - (Math.Floor((dp_rad[i] + 180) / 360d) * 360d) - 180; }
            // deal with wrapped edge cases  
            for (int i = 0; i < n - 1; ++i) { if ((dps_rad[i] == -180) && (dp_rad[i] > 0)) { dps_rad[i] = 180; } }
            // calculate correction
            for (int i = 0; i < n - 1; ++i) { ddps_rad[i] = dps_rad[i] - dp_rad[i]; }
            // deal with small changes
            for (int i = 0; i < n - 1; ++i) { if (Math.Abs(dp_rad[i]) < limit) { ddps_rad[i] = 0; } }
            // calculate cumulative correction
            correction[0] = ddps_rad[0];
            for (int i = 1; i < n - 1; ++i) { correction[i] = correction[i - 1] + ddps_rad[i]; }
            // add in corrections
            for (int i = 1; i < n; ++i) { p[i] = p[i] + correction[i - 1]; }
            return p;
        }
    }
}
