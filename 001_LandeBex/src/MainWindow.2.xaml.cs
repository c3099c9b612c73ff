using LandeBex.Utilities;
using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LandeBex
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainWindowViewModel mainWindowViewModel;

        public MainWindow()
        {
            InitializeComponent();
            // The view model must exist before DataContext is set and before its CloseDevice
            // handler is hooked to Closing.
            mainWindowViewModel = new MainWindowViewModel();
            DataContext = mainWindowViewModel;
            Closing += mainWindowViewModel.CloseDevice;
            ResourceDictionaryManager.ApplyLanguage(this, SettingsManager.Settings.Language);
        }

        /// <summary>
        /// State, activation and deactivation all feed the same margin rule, so each change
        /// re-evaluates it.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            setMargin();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            setMargin();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            setMargin();
        }

        /// <summary>
        /// Picks the grid margin from window state and focus; maximized and active gets the largest
        /// inset (9), maximized-inactive or normal-active gets 7, everything else 5.
        /// </summary>
        private void setMargin()
        {
            if (WindowState == WindowState.Maximized && IsActive)
            {
                MainGrid.Margin = new Thickness(9);
            }
            else if ((WindowState == WindowState.Maximized && !IsActive) ||
                     (WindowState == WindowState.Normal && IsActive))
            {
                MainGrid.Margin = new Thickness(7);
            }
            else
            {
                MainGrid.Margin = new Thickness(5);
            }
        }

    }
}
