/*
 * Window bound to a SyncViewModel built from the device and the main view model. Like the progress
 * window, it clears the system-menu style bit once its native handle exists. It gives the view
 * model a close action unless one is already set.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;

namespace LandeBex.Views
{
    using System.Windows;
    using System.Windows.Controls;

    using System.Windows.Controls.Primitives;
    using LandeBex.Models;
    using LandeBex.Commands;
    using LandeBex.ViewModels;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;

    /// <summary>
    /// Interaction logic for LandeBex.Views.SyncView.xaml
    /// </summary>
    public partial class SyncView : Window
    {
        #region P/Invoke
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        #endregion
        #region private members
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        #endregion

        SyncViewModel syncViewModel;
        public SyncView(Device device, MainViewModel mainViewModel)
        {
            // Attached before InitializeComponent so it runs when the native window is created.
            SourceInitialized += MainWindow_SourceInitialized;
            
            InitializeComponent();

            syncViewModel = new SyncViewModel(device, mainViewModel);
            DataContext = syncViewModel;
            // Keeps a close action the view model set itself; otherwise the view model closes this
            // window.
            if (syncViewModel.CloseAction == null)
                syncViewModel.CloseAction = new Action(Close);
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this);
            var value = GetWindowLong(hwnd.Handle, GWL_STYLE);

            // Reads the current style and writes it back with only WS_SYSMENU cleared.
            SetWindowLong(hwnd.Handle, GWL_STYLE, (int)(value & ~WS_SYSMENU));
        }
    }
}
