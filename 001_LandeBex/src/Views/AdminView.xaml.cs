/*
 * Dialog that binds its content to an AdminViewModel built over the shared MainViewModel. Its only
 * button closes the window.
 */
using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using LandeBex.Properties;
using System.Net.Sockets;

namespace LandeBex.Views
{
    /// <summary>
    /// Interaction logic for AdminView.xaml
    /// </summary>
    public partial class AdminView : Window
    {
        private AdminViewModel adminViewModel;

        public AdminView(MainViewModel mainViewModel)
        {
            InitializeComponent();
            // A new AdminViewModel is created each time the window opens and wraps the main view
            // model passed in.
            adminViewModel = new AdminViewModel(mainViewModel);

            DataContext = adminViewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
