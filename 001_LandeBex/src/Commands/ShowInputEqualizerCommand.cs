using LandeBex.Models;
using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the equalizer window for one input, reusing one open instance.
    /// </summary>
    public class ShowInputEqualizerCommand : ICommand
    {
        private Input currentInput;
        private EqualizerView equalizerView;
        private MainViewModel mainViewModel;

        public ShowInputEqualizerCommand(Input currentInput, MainViewModel mainViewModel)
        {
            this.currentInput = currentInput;
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // The handlers are no-ops, so this is evaluated only when WPF first queries it.
            return currentInput != null;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            try
            {
                // A closed window cannot be reopened, so a new one is built once the old one is no
                // longer loaded.
                if (equalizerView == null || !equalizerView.IsLoaded)
                {
                    // The window is bound to the equalizer of the input captured when the command
                    // was built.
                    equalizerView = new EqualizerView(currentInput.Equalizer, mainViewModel);
                }
                equalizerView.Show();
                equalizerView.Activate();
                if (equalizerView.WindowState == WindowState.Minimized)
                {
                    equalizerView.WindowState = WindowState.Normal;
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
