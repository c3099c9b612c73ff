/*
 * Channel strip for one input: after the XAML loads, an InputControlViewModel wrapping the input
 * and the main view model becomes the DataContext; MainViewModel.updateChannelControls creates one
 * per input of the current device.
 */
using LandeBex.Converters;
using LandeBex.Models;
using LandeBex.UserControls;
using LandeBex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace LandeBex.UserControls
{
    /// <summary>
    /// Interaction logic for InputControl.xaml
    /// </summary>
    public partial class InputControl : UserControl
    {
        Input input;
        public InputControl(Input input, MainViewModel mainViewModel)
        {
            InitializeComponent();
            this.input = input;
            this.DataContext = new InputControlViewModel(input, mainViewModel);
        }
    }
}
