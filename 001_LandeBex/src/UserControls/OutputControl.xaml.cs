using LandeBex.Models;
using LandeBex.ViewModels;
using System.Windows.Controls;

namespace LandeBex.UserControls
{
    /// <summary>
    /// Interaction logic for OutputControl.xaml
    /// </summary>
    public partial class OutputControl : UserControl
    {
        public OutputControl(Output output, MainViewModel mainViewModel)
        {
            InitializeComponent();
            // Each output control gets its own view model wrapping this output. Bindings in the XAML
            // resolve against that view model.
            this.DataContext = new OutputControlViewModel(output, mainViewModel);
        }
    }
}
