/*
 * Window that edits one limiter through a LimiterViewModel set as its DataContext. Its title names
 * the input or output the limiter belongs to, and its toolbar handler trims the standard toolbar
 * template.
 */
using System;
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
    /// Interaction logic for LandeBex.Views.LimiterView.xaml
    /// </summary>
    public partial class LimiterView : Window
    {
        LimiterViewModel limiterViewModel;
        public LimiterView(Limiter limiter, MainViewModel mainViewModel)
        {
            InitializeComponent();

            limiterViewModel = new LimiterViewModel(limiter, mainViewModel);
            DataContext = limiterViewModel;

            // Adds the parent's name in parentheses only when it isn't empty: input 2 named Mic
            // gives "Limiter von Eingang 2 (Mic)", and an unnamed output 3 gives "Limiter von
            // Ausgang 3". Parents that are neither Input nor Output keep the title from XAML.
            string str = "";
            if (!limiter.Parent.Name.Equals(""))
                str = " (" + limiter.Parent.Name + ")";
            if (limiter.Parent is Models.Input)
                Title = "Limiter von Eingang " + limiter.Parent.Number.ToString() + str;
            else if(limiter.Parent is Models.Output)
                Title = "Limiter von Ausgang " + limiter.Parent.Number.ToString() + str;
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

        /// <summary>
        /// Looks up the named template parts and leaves any that are missing untouched, as in the
        /// equalizer window.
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
