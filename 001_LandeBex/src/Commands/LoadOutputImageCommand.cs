/*
 * Lets the user pick a JPEG or PNG file and stores its full path in the output's ImagePath; a
 * cancelled dialog changes nothing.
 */
using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.Properties;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;

namespace LandeBex.Commands
{
  public class LoadOutputImageCommand : ICommand
  {
    private Output output;

    public LoadOutputImageCommand(Output output)
    {
      this.output = output;
    }

    public bool CanExecute( object parameter )
    {
      return true;
    }

    /// <summary>
    /// The event stores no handlers, which matches a CanExecute that always returns true.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }
    public void Execute( object parameter )
    {
      OpenFileDialog openFileDialog = new OpenFileDialog
      {
        Filter = Resources.AllSupportedImageFormats + "|*.jpg;*.jpeg;*.png|" + "JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|" + "Portable Network Graphic (*.png)|*.png",
        Title = Resources.LoadImage
      };
      bool? result = openFileDialog.ShowDialog( );
      if (result == true)
      {
        string filename = openFileDialog.FileName;
        this.output.ImagePath = filename;
      }
    }
  }
}
