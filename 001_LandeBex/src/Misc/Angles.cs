/*
 * Converts angles between degrees and radians; for example, 180 degrees gives pi and pi gives 180
 * back.
 */
using System;

namespace LandeBex.Misc {
    public static class Angles {
        public static double degreeToRadian(double angle) {
            return Math.PI*angle/180.0;
        }

        public static double radianToDegree(double angle) {
            return angle*180.0/Math.PI;
        }
    }
}
