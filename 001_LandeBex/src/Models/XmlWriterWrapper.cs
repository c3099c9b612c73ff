using System;
using System.Xml;

namespace LandeBex.Models
{
    public class XmlWriterWrapper
    {

        public static void saveToFile(IWriteableToDocument obj, string fileName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "     ";
            settings.NewLineOnAttributes = false;
            settings.OmitXmlDeclaration = true;
            // Fragment conformance allows the version processing instruction with no XML
            // declaration before the root element.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteProcessingInstruction("Version", "1.1");
                obj.WriteToDocument(writer);
                // Close is also done by the using block; the second call has no effect.
                writer.Close();
            }
        }

    }
}
