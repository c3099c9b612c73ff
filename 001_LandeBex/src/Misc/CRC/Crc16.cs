using System;

namespace LandeBex.Misc.CRC
{
    /// <summary>
    /// CRC-16 (reflected polynomial 0xA001, start value 0, no final XOR) used for the
    /// microcontroller firmware image.
    /// </summary>
    public static class Crc16
    {
        /// <summary>
        /// Calculates the crc16-checksum of the given bytearray
        /// </summary>
        /// <param name="bytes">Bytearray</param>
        /// <returns>Crc16-Value</returns>
        public static ushort ComputeChecksum(byte[] bytes)
        {
            UInt16 crc = 0;

            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = bytes[i];

                crc = crc16_update(crc, b);
            }

            return crc;
        }

        /// <summary>
        /// Takes the crc-Value and the given bytevalue an calculates the next part of the crc16-checksum value
        /// </summary>
        /// <param name="crc">Crcvalue</param>
        /// <param name="tmp">Bytevalue</param>
        /// <returns>Crc16-Value</returns>
        private static UInt16 crc16_update(ushort crc, byte tmp)
        {
            // This is a reflected CRC16 step with polynomial 0xA001, working one bit at a time
            // from the low bit.
            crc ^= tmp;

            for (int i = 0; i < 8; i++)
            {
                if (Convert.ToBoolean(crc & 1))
                    crc = (ushort)((crc >> 1) ^ 0xA001);
                else
                    crc = (ushort)(crc >> 1);
            }

            return crc;
        }
    }
}
