/*
 * Handles the main window's shell events; its data comes from the MainViewModel it is given, which
 * also serves as its binding context. WPF raises Closing before Closed, so the user's view-model
 * choices are saved to the application settings first. After that every device link is closed and
 * the application shuts down. The exit menu item starts the same sequence, but only after the user
 * confirms it.
 */
using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace LandeBex {
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        private readonly MainViewModel mainViewModel;

        public MainWindow(MainViewModel mainViewModel) {
            InitializeComponent();
            this.mainViewModel = mainViewModel;
            DataContext = mainViewModel;
        }

        /// <summary>
        /// Close() raises Window_Closing and then Window_Closed, so the settings are saved and the
        /// links closed here only when the user chooses OK; Cancel leaves the window open.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e) {
            if (MessageBox.Show("LandeBex beenden?", "",
                    MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK) {
                Close();
            }
        }


        /// <summary>
        /// Walks up the visual tree from the clicked element until it reaches a ListViewItem, the
        /// ListView itself or the root.
        /// </summary>
        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var originalSource = (DependencyObject) e.OriginalSource;
            var source = (ListView) sender;
            while (originalSource != null && originalSource != source) {
                if (originalSource.GetType() == typeof(ListViewItem)) {
                    break;
                }

                originalSource = VisualTreeHelper.GetParent(originalSource);
            }
        }

        /// <summary>
        /// Each Close call sits in its own try block so that one device that fails does not keep
        /// the others from being closed. Devices with no communicator are skipped by the
        /// null-conditional call.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            foreach (var device in mainViewModel.Setup.Devices) {
                try {
                    device.Communicator?.Close();
                } catch (Exception) {
                }
            }
            // Shutdown ends the whole process, so any other open windows close as well.
            Application.Current.Shutdown();
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // Copies the current view-model values into the user settings. Nothing is stored until
            // Save below runs, so each value must be assigned before that call.
            Settings.Default.AdminMode = mainViewModel.AdminMode;
            Settings.Default.BeamDeviceOperator = mainViewModel.BeamDeviceOperator;
            Settings.Default.Language = mainViewModel.Language;
            Settings.Default.Skin = mainViewModel.Skin;
            Settings.Default.FrequencyLowerBoundary = mainViewModel.FrequencyLowerBoundary;
            Settings.Default.FrequencyUpperBoundary = mainViewModel.FrequencyUpperBoundary;
            Settings.Default.FrequencyResolution = mainViewModel.FrequencyResolution;
            Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Makes every FrameworkElement format bound values with the current culture's language
            // tag instead of the WPF default. Overriding the metadata of a dependency property is
            // a process-wide change that WPF allows only once per type.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
        }
    }
}
