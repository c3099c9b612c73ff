using System;
using System.Collections.Generic;

namespace LandeBex.Misc
{
    /// <summary>
    /// Hex text, two digits per byte, as the device sends and expects binary data.
    /// </summary>
    public static class TypeConvertions
    {
        /// <summary>
        /// Upper or lower case digits. A character that is no hex digit throws FormatException, an
        /// odd number of digits ArgumentOutOfRangeException.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            byte[] bytes = new byte[(hex.Length + 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Two upper-case digits per byte, no separators.
        /// </summary>
        public static string ByteArrayToStringOther(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Cuts text into parts of partLength characters; the last part may be shorter.
        /// </summary>
        public static IEnumerable<string> SplitInParts(string text, int partLength)
        {
            for (int i = 0; i < text.Length; i += partLength)
                yield return text.Substring(i, Math.Min(partLength, text.Length - i));
        }
    }
}
