using LandeBex.Models;
using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// Opens the limiter window for one channel, reusing one open instance.
    /// </summary>
    public class ShowLimiterCommand : ICommand
    {
        private Channel currentChannel;
        private LimiterView limiterView;
        private MainViewModel mainViewModel;

        public ShowLimiterCommand(Channel currentChannel, MainViewModel mainViewModel)
        {
            this.currentChannel = currentChannel;
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            // The handlers are no-ops, so this check is effectively made only once.
            return currentChannel != null;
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
                // A closed window is replaced by a new one, because a closed window cannot be
                // shown again.
                if (limiterView == null || !limiterView.IsLoaded)
                {
                    // The window is bound to the limiter of the channel captured when the command
                    // was built.
                    limiterView = new LimiterView(currentChannel.Limiter, mainViewModel);
                }
                limiterView.Show();
                limiterView.Activate();
                if (limiterView.WindowState == WindowState.Minimized)
                {
                    limiterView.WindowState = WindowState.Normal;
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }
    }
}
