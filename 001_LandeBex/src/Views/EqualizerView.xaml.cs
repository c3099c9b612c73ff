/*
 * Window that edits one equalizer through an EqualizerViewModel built from that equalizer and the
 * main view model, which becomes its DataContext. Its toolbar handler trims the standard toolbar
 * template.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;
using LandeBex.Models;
using LandeBex.Commands;
using OxyPlot;
using OxyPlot.Wpf;
using LandeBex.ViewModels;

namespace LandeBex.Views
{
    /// <summary>
    /// Interaction logic for LandeBex.Views.EqualizerView.xaml
    /// </summary>
    public partial class EqualizerView : Window
    {
        EqualizerViewModel equalizerViewModel;
        public EqualizerView(Equalizer equalizer, MainViewModel mainViewModel)
        {
            InitializeComponent();

            equalizerViewModel = new EqualizerViewModel(equalizer, mainViewModel);
            DataContext = equalizerViewModel;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hides the toolbar's overflow area and removes the main panel's margin by looking up
        /// OverflowGrid and MainPanelBorder in the applied template. A part that isn't found is
        /// skipped, so a template without it is left unchanged.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;
            FrameworkElement overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
            FrameworkElement mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness();
            }
        }
    }
}
