using LandeBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Commands implementing the ICommand interface.
    /// </summary>
    public class SkinCommand : ICommand
    {
        /// <summary>
        /// The mainViewModel which is needed to update the UI.
        /// </summary>
        private MainViewModel mainViewModel;

        /// <summary>
        /// Constructor of skin command.
        /// </summary>
        /// <param name="mainViewModel"></param>
        public SkinCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Command always can execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Required by ICommand; never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Executes the command of skin.
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            try
            {
                ResourceDictionary resDictionary = new ResourceDictionary();
                // "0" selects the dark theme; any other value, including null, selects light. A
                // non-string parameter throws on the cast.
                if ((string)parameter == "0")
                {
                    resDictionary.Source = new Uri(@"Themes\ExpressionDark.xaml", UriKind.Relative);
                    // The choice is saved to user settings only when those settings are saved
                    // elsewhere.
                    Properties.Settings.Default.Skin = 0;
                }
                else
                {
                    resDictionary.Source = new Uri(@"Themes\ExpressionLight.xaml", UriKind.Relative);
                    Properties.Settings.Default.Skin = 1;
                }
                // The theme is added on top of earlier merged dictionaries, so the last one added
                // wins for keys they share.
                Application.Current.Resources.MergedDictionaries.Add(resDictionary);
                mainViewModel.Skin = Properties.Settings.Default.Skin;
                //Update device specific skin settings as well
                foreach (var device in mainViewModel.Setup.Devices)
                {
                    // Plot colours are set in code, so they don't follow the resource change on
                    // their own.
                    device.RefreshPlotModelColors();
                }
            }
            catch (Exception e)
            {
               mainViewModel.snackbarMessage(e);
            }
        }
    }
}
