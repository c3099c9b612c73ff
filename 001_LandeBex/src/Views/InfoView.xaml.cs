/*
 * Info window that binds to itself to show the running assembly's version and closes when its
 * button is clicked.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;

namespace LandeBex.Views
{
    /// <summary>
    /// Interaction logic for LandeBex.Views.InfoView.xaml
    /// </summary>
    public partial class InfoView : Window
    {
        /// <summary>
        /// Read from the executing assembly's name when each window instance is created.
        /// </summary>
        System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        public System.Version Version
        {
            get
            {
                return version;
            }
        }
        public InfoView()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
