using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;


namespace LandeBex.Converters
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }
        /// <summary>
        /// Shows an enum member's DescriptionAttribute text when it has one. Otherwise it shows the
        /// member name.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // Looks up the field by the value's name. A combined flag or undefined value
                    // has no field, so fi is null and the result is an empty string.
                    FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        var attributes = ((DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false));
                        return ((attributes.Length > 0) && (!String.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                    }
                }

                // A null value also gives an empty string, never null.
                return string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
