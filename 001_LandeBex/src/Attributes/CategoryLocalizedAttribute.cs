using System;
using System.ComponentModel;

namespace LandeBex.Attributes
{
    /// <summary>
    /// A property grid category whose text comes from Properties.Resources by key; a key that is
    /// not there shows the key itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CategoryLocalizedAttribute : CategoryAttribute
    {
        public CategoryLocalizedAttribute(string key) : base(key)
        {
        }

        protected override string GetLocalizedString(string value)
        {
            return Properties.Resources.ResourceManager.GetString(value, Properties.Resources.Culture) ?? value;
        }
    }
}
