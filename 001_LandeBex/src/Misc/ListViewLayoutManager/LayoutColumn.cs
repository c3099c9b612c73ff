using System;
using System.Windows;
using System.Windows.Controls;

namespace LandeBex.Misc.ListViewLayoutManager {
    /// <summary>
    /// Base of the column kinds: reads the attached width property that marks a GridViewColumn.
    /// </summary>
    public abstract class LayoutColumn {
        protected static bool HasPropertyValue(GridViewColumn column, DependencyProperty dp) {
            if(column==null)
                throw new ArgumentNullException("column");
            object value = column.ReadLocalValue(dp);
            return value!=null&&value.GetType()==dp.PropertyType;
        }

        protected static double? GetColumnWidth(GridViewColumn column, DependencyProperty dp) {
            if(!HasPropertyValue(column, dp))
                return null;
            return (double)column.ReadLocalValue(dp);
        }
    }
}
