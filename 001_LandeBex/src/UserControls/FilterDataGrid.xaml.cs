/*
 * A DataGrid subclass that keeps the application's standard DataGrid look.
 */
using System.Windows;
using System.Windows.Controls;

namespace LandeBex.UserControls
{
    /// <summary>
    /// Interaction logic for FilterDataGrid.xaml
    /// </summary>
    public partial class FilterDataGrid : DataGrid
    {
        public FilterDataGrid()
        {
            InitializeComponent();
            // Implicit styles match only the exact type, so this subclass links to the DataGrid
            // style dynamically by its resource key.
            this.SetResourceReference(StyleProperty, typeof(DataGrid));
        }
    }
}
