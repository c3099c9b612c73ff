using System;

namespace LandeBex.Misc
{
    public static class GenerateMessageHelper
    {
        /// <summary>
        /// The hex text (512 digits) of the 256-byte block blockIndex of data. A short last block
        /// is filled with 0x00 for presets (padWithZeros) and with 0xFF otherwise, which is what the
        /// microcontroller image's CRC assumes beyond the data.
        /// </summary>
        public static string generateMessageHelper(byte[] data, int blockIndex, bool padWithZeros)
        {
            byte[] block = new byte[256];
            if (!padWithZeros)
                for (int i = 0; i < block.Length; i++)
                    block[i] = 0xFF;
            Array.Copy(data, blockIndex * 256, block, 0, Math.Min(256, data.Length - blockIndex * 256));
            return TypeConvertions.ByteArrayToStringOther(block);
        }
    }
}
