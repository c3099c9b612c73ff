// Stand-in for LibGIS.Net's IntelHex reader: reads one Intel HEX record per call
// (":" count, 16-bit address, type, data, checksum, all as hex pairs) and checks its checksum.
using System;
using System.IO;

namespace LibGIS.Net
{
    /// <summary>One Intel HEX record.</summary>
    public class IntelHexStructure
    {
        public int type;
        public int dataLen;
        public byte[] data;
    }

    public class IntelHex
    {
        /// <summary>
        /// Reads the next record. Returns null at the end of the stream; a malformed record or one
        /// whose checksum does not match throws an InvalidDataException.
        /// </summary>
        public IntelHexStructure ReadLong(StreamReader reader)
        {
            string line;
            do
            {
                line = reader.ReadLine();
                if (line == null)
                    return null;
                line = line.Trim();
            } while (line.Length == 0);

            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                throw new InvalidDataException("Not an Intel HEX record: " + line);

            byte[] bytes = new byte[(line.Length - 1) / 2];
            try
            {
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
            }
            catch (FormatException)
            {
                throw new InvalidDataException("Not an Intel HEX record: " + line);
            }

            // count, address (2), type, data, checksum
            int dataLen = bytes[0];
            if (bytes.Length != dataLen + 5)
                throw new InvalidDataException("Wrong record length: " + line);

            // All bytes of a record, the checksum included, add up to 0 (mod 256).
            int sum = 0;
            foreach (byte b in bytes)
                sum += b;
            if ((sum & 0xFF) != 0)
                throw new InvalidDataException("Checksum error: " + line);

            IntelHexStructure record = new IntelHexStructure { type = bytes[3], dataLen = dataLen, data = new byte[dataLen] };
            Array.Copy(bytes, 4, record.data, 0, dataLen);
            return record;
        }
    }
}
