/*
 * Progress window driven by a ProgressViewModel created from the device, an integer type and the
 * main view model. Once the native window exists, its system-menu style bit is cleared, which
 * removes the title-bar menu and close button. The view model gets an action to close the window
 * unless it already has one.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;
using LandeBex.Models;
using LandeBex.Commands;
using OxyPlot;
using OxyPlot.Wpf;
using LandeBex.ViewModels;

namespace LandeBex.Views
{
    using System.Windows;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;


    /// <summary>
    /// Interaction logic for LandeBex.Views.ProgressView.xaml
    /// </summary>
    public partial class ProgressView : Window
    {
#region P/Invoke
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
#endregion

        #region private members
        /// <summary>
        /// Win32 index of the window style value and the style bit for the system menu.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        #endregion



        ProgressViewModel progressViewModel;
        public ProgressViewModel ProgressViewModel
        {
            get
            {
                return progressViewModel;
            }
            set
            {
                progressViewModel = value;
            }
        }
        public ProgressView(Device device, int type, MainViewModel mainViewModel)
        {
            // Subscribed before InitializeComponent so the handler is in place when the window
            // handle is created.
            this.SourceInitialized += MainWindow_SourceInitialized;

            InitializeComponent();

            progressViewModel = new ProgressViewModel(device, type, mainViewModel);
            DataContext = progressViewModel;
            // Lets the view model close the window; an action it set itself is kept.
            if (progressViewModel.CloseAction == null)
                progressViewModel.CloseAction = new Action(this.Close);
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this);
            var value = GetWindowLong(hwnd.Handle, GWL_STYLE);

            // Writes back the current style with only bit 0x80000 cleared, leaving every other
            // style bit as it was.
            SetWindowLong(hwnd.Handle, GWL_STYLE, (int)(value & ~WS_SYSMENU));
        }
    }
}
