using LandeBex.Models;
using LandeBex.ViewModels;
using LandeBex.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
    /// <summary>
    /// A command that is always enabled and does nothing when executed.
    /// </summary>
    public class DebugCommand : ICommand
    {
        private MainViewModel mainViewModel;

        public DebugCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// No handlers are stored, because CanExecute never changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
        }
    }
}
