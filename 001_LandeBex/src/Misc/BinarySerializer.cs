using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace LandeBex.Misc
{
    /// <summary>
    /// Reads objects stored with the binary formatter, such as the older .ds data sheet files.
    /// </summary>
    public static class BinarySerializer
    {
        public static T ReadFromBinaryFile<T>(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
