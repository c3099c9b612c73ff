using LandeBex.Properties;
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Compares the program version with the newest version the update server publishes at the
    /// location in the UpdateLocation setting (a path or URL; a relative one is taken from the
    /// program folder).
    /// </summary>
    public class CheckForUpdatesCommand : ICommand
    {
        public CheckForUpdatesCommand()
        {
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The check at start runs in the background and only speaks when a newer version exists.
        /// An unreachable update location stays silent.
        /// </summary>
        public void StartSilent()
        {
            Task.Run(() =>
            {
                try
                {
                    Version newerVersion = getNewerVersion();
                    if (newerVersion != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => showResult(newerVersion)));
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        public async void Execute(object parameter)
        {
            try
            {
                // An unreachable server can take long to give up, so the window stays responsive.
                showResult(await Task.Run(() => getNewerVersion()));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Resources.CheckForUpdates, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the published version when it is newer than this program, otherwise null. In the
        /// published file, lines starting with '#' are comments and the first other line is the
        /// version.
        /// </summary>
        internal static Version getNewerVersion()
        {
            // The base ends in a separator, so a relative location lands inside the program folder.
            Uri location = new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + "/"), Settings.Default.UpdateLocation);
            using (WebClient webClient = new WebClient())
            {
                Version newestVersion = Version.Parse(webClient.DownloadString(location).Split('\n')
                    .Select(line => line.Trim()).First(line => line.Length > 0 && !line.StartsWith("#")));
                return newestVersion > Assembly.GetExecutingAssembly().GetName().Version ? newestVersion : null;
            }
        }

        private void showResult(Version newerVersion)
        {
            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (newerVersion != null)
            {
                MessageBox.Show($"A newer version of LandeBex is available: {newerVersion} (installed: {currentVersion}).", Resources.CheckForUpdates, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show($"LandeBex is up to date ({currentVersion}).", Resources.CheckForUpdates, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
