using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace LandeBex.Models
{
    /// <summary>
    /// A System.Version that XmlSerializer can write and read, as the element text "1.1.0".
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(VersionXmlConverter))]
    public class VersionXml
    {
        public VersionXml()
        {
        }

        public VersionXml(Version version)
        {
            this.Version = version;
        }

        [XmlIgnore]
        public Version Version { get; set; }

        [XmlText]
        public string Value
        {
            get { return this.Version?.ToString(); }
            set { this.Version = string.IsNullOrEmpty(value) ? null : new Version(value); }
        }

        public static implicit operator Version(VersionXml versionXml)
        {
            return versionXml?.Version;
        }

        public static implicit operator VersionXml(Version version)
        {
            return version == null ? null : new VersionXml(version);
        }

        public override string ToString()
        {
            return this.Value;
        }
    }

    /// <summary>
    /// Lets the data sheet view edit the version as text, also on a new sheet that has none yet.
    /// </summary>
    public class VersionXmlConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string text ? new VersionXml { Value = text } : base.ConvertFrom(context, culture, value);
        }
    }
}
