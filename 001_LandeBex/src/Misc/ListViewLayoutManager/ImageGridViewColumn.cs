/*
 * Base for ListView columns that show one image per row. The constructor builds a cell template
 * holding an Image whose Source is bound to the row item through the column itself as converter,
 * which forwards to the subclass's GetImageSource. Its Stretch is bound to the fixed value passed
 * in.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LandeBex.Misc.ListViewLayoutManager {
    public abstract class ImageGridViewColumn : GridViewColumn, IValueConverter {
        /// <summary>
        /// Without an argument, images keep their natural size.
        /// </summary>
        protected ImageGridViewColumn() : this(Stretch.None) { }

        protected ImageGridViewColumn(Stretch imageStretch) {
            var image = new FrameworkElementFactory(typeof(Image));

            var sourceBinding = new Binding();
            sourceBinding.Converter=this;
            sourceBinding.Mode=BindingMode.OneWay;
            image.SetBinding(Image.SourceProperty, sourceBinding);

            var stretchBinding = new Binding();
            // A binding with a Source and no path yields that Stretch value itself, the same for
            // every row.
            stretchBinding.Source=imageStretch;
            image.SetBinding(Image.StretchProperty, stretchBinding);

            var cellTemplate = new DataTemplate();
            cellTemplate.VisualTree=image;

            CellTemplate=cellTemplate;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return GetImageSource(value);
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }

        protected abstract ImageSource GetImageSource(object value);
    }
}
