/*
 * Base for ListView columns that show a value computed from the whole row item. The constructor
 * gives the column a path-less OneWay DisplayMemberBinding whose converter is the column itself.
 * Convert checks the item against BindingType and hands it to the subclass's ConvertValue.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace LandeBex.Misc.ListViewLayoutManager {
    public abstract class ConverterGridViewColumn : GridViewColumn, IValueConverter {
        readonly Type bindingType;

        protected ConverterGridViewColumn(Type bindingType) {
            if(bindingType==null)
                throw new ArgumentNullException("bindingType");

            this.bindingType=bindingType;

            var binding = new Binding();
            binding.Mode=BindingMode.OneWay;
            binding.Converter=this;

            DisplayMemberBinding=binding;
        }

        public Type BindingType {
            get {
                return bindingType;
            }
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // An item of any other type, or null, throws InvalidOperationException instead of
            // showing a cell value.
            if(!bindingType.IsInstanceOfType(value))
                throw new InvalidOperationException();

            return ConvertValue(value);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }

        protected abstract object ConvertValue(object value);
    }
}
