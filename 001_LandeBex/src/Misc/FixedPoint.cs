using System;

namespace LandeBex.Misc
{
    /// <summary>
    /// Signed 8.24 fixed point as the DSP uses it: a 32-bit two's-complement word with 24
    /// fractional bits, so 0x01000000 is 1.0 and the range is [-128, 128).
    /// </summary>
    public static class FixedPoint
    {
        /// <summary>
        /// value * 2^24, rounded to the nearest word (ties to even), as 4 bytes MSB first. A value
        /// outside [-128, 128) or NaN throws OverflowException.
        /// </summary>
        public static byte[] to824(double value)
        {
            return to824(Convert.ToInt32(value * 16777216d));
        }

        /// <summary>
        /// The raw integer, not scaled (sample counts), as 4 bytes MSB first.
        /// </summary>
        public static byte[] to824(int value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// The word of to824 as 8 hex digits, e.g. 1.0 gives "01000000" and -1.0 "FF000000".
        /// </summary>
        public static string to824string(double value)
        {
            return TypeConvertions.ByteArrayToStringOther(to824(value));
        }

        public static string to824string(int value)
        {
            return TypeConvertions.ByteArrayToStringOther(to824(value));
        }

        /// <summary>
        /// Inverse of to824(double) for a word read as one number.
        /// </summary>
        public static double from824(uint value)
        {
            return fixedPointToDouble(value, 32, 24);
        }

        /// <summary>
        /// Reads the low totalBits of value as a signed two's-complement number with
        /// fractionalBits fractional bits.
        /// </summary>
        public static double fixedPointToDouble(uint value, uint totalBits, int fractionalBits)
        {
            long signed = value;
            if ((signed & (1L << (int)(totalBits - 1))) != 0)
                signed -= 1L << (int)totalBits;
            return signed / Math.Pow(2, fractionalBits);
        }
    }
}
