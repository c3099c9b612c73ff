/*
 * Splash window that binds to itself and shows the version of the assembly that holds this code.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LandeBex.Windows {
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : Window {
        public Version Version {
            get { return version; }

        }

        /// <summary>
        /// The field initializer runs before the constructor, so Version is set before the window
        /// binds to it.
        /// </summary>
        private Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

        public SplashScreenWindow() {
            InitializeComponent();
            DataContext = this;
        }

    }
}
