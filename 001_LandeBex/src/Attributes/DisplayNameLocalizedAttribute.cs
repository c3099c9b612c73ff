using System;
using System.ComponentModel;

namespace LandeBex.Attributes
{
    /// <summary>
    /// A property grid display name whose text comes from Properties.Resources by key; a key that
    /// is not there shows the key itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayNameLocalizedAttribute : DisplayNameAttribute
    {
        public DisplayNameLocalizedAttribute(string key) : base(key)
        {
        }

        public override string DisplayName
        {
            get { return Properties.Resources.ResourceManager.GetString(DisplayNameValue, Properties.Resources.Culture) ?? DisplayNameValue; }
        }
    }
}
