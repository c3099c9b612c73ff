using LandeBex.Models;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;
using LandeBex.Views;

namespace LandeBex.Commands
{
    /// <summary>
    /// Command to show the output equalizer.
    /// </summary>
    public class ShowOutputEqualizerCommand : ICommand
    {
        /// <summary>
        /// The current output.
        /// </summary>
        private Output currentOutput;
        /// <summary>
        /// The equalizer window of the output.
        /// </summary>
        private EqualizerView equalizerView;
        /// <summary>
        /// To display notifications.
        /// </summary>
        private MainViewModel mainViewModel;

        /// <summary>
        /// Constructor of show output equalizer command.
        /// </summary>
        /// <param name="currentOutput"></param>
        /// <param name="mainViewModel"></param>
        public ShowOutputEqualizerCommand(Output currentOutput,
            MainViewModel mainViewModel)
        {
            this.currentOutput = currentOutput;
            this.mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Command can execute when the current output is set.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return currentOutput != null;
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
        /// Executes the command to show the output equalizer.
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            try
            {
                //Initialize window if neccessary
                if (equalizerView == null || !equalizerView.IsLoaded)
                {
                    // The equalizer and output are fixed when the command is built; a null output
                    // makes this throw and the message goes to the snackbar.
                    equalizerView = new EqualizerView(currentOutput.Equalizer, mainViewModel);
                }
                equalizerView.Show();
                equalizerView.Activate();
                // Show and Activate don't restore a minimised window, so it is set to Normal.
                if (equalizerView.WindowState == System.Windows.WindowState.Minimized)
                {
                    equalizerView.WindowState = System.Windows.WindowState.Normal;
                }
            }
            catch (Exception e)
            {
            mainViewModel.snackbarMessage(e);
            }
        }
    }
}
