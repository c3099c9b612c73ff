using System.Xml;

namespace LandeBex.Interfaces
{
    /// <summary>
    /// Writes itself as XML, see XmlWriterWrapper.saveToFile.
    /// </summary>
    public interface IWriteableToDocument
    {
        void WriteToDocument(XmlWriter writer);
    }
}
