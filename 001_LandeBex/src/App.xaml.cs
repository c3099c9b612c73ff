using LandeBex.ViewModels;
using LandeBex.Windows;
using System.Windows;
using System.Windows.Threading;

namespace LandeBex
{
    /// <summary>
    /// Starts the program. The main window ends it through its own Window_Closed, so the splash
    /// closing first does not (ShutdownMode is OnExplicitShutdown).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SplashScreenWindow splashScreen = new SplashScreenWindow();
            splashScreen.Show();
            // Lets the splash draw before the slow start-up work blocks this thread.
            splashScreen.Dispatcher.Invoke(() => { }, DispatcherPriority.Render);

            MainViewModel mainViewModel = new MainViewModel();
            // Device constructors look up their data sheet, so the sheets load before any device
            // exists.
            mainViewModel.loadDataSheets();
            mainViewModel.updateDevicesCV();

            MainWindow mainWindow = new MainWindow(mainViewModel);
            MainWindow = mainWindow;
            mainWindow.Show();
            splashScreen.Close();

            mainViewModel.RefreshDevicesCommand.Execute(new object[] { true });
        }
    }
}
