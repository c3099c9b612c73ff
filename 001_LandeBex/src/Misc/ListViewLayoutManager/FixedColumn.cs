/*
 * Marks GridViewColumns as fixed-width through an attached Width property, which defaults to 0.
 * The class has a private constructor and is used only through static members that read and test
 * the property via helpers inherited from LayoutColumn.
 */
using System.Windows;
using System.Windows.Controls;

namespace LandeBex.Misc.ListViewLayoutManager {
    public sealed class FixedColumn : LayoutColumn {
        public static readonly DependencyProperty WidthProperty=
            DependencyProperty.RegisterAttached("Width", typeof(double), typeof(FixedColumn));

        private FixedColumn() {
        }

        public static double GetWidth(DependencyObject obj) {
            return (double)obj.GetValue(WidthProperty);
        }
        public static void SetWidth(DependencyObject obj, double width) {
            obj.SetValue(WidthProperty, width);
        }

        public static bool IsFixedColumn(GridViewColumn column) {
            // A null column is never fixed.
            if(column==null)
                return false;
            return HasPropertyValue(column, WidthProperty);
        }
        public static double? GetFixedWidth(GridViewColumn column) {
            return GetColumnWidth(column, WidthProperty);
        }

        /// <summary>
        /// Returns the same column so the call can be used inline while building columns.
        /// </summary>
        public static GridViewColumn ApplyWidth(GridViewColumn gridViewColumn, double width) {
            SetWidth(gridViewColumn, width);
            return gridViewColumn;
        }
    }
}
