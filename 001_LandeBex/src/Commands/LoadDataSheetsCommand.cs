/*
 * Loads a list of data sheets from a file the user picks and replaces the main view model's
 * DataSheets collection with them. Execute shows the file dialog, asks the user to confirm the
 * overwrite, then picks XML or binary deserialization from the file extension. On success it
 * copies the list into a new ObservableCollection. A failed read shows an error box and leaves the
 * existing collection as it was.
 */
using LandeBex.Misc;
using LandeBex.Models;
using LandeBex.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace LandeBex.Commands
{
  public class LoadDataSheetsCommand : ICommand
  {
    private DataSheetViewModel dataSheetViewModel;

    public LoadDataSheetsCommand( DataSheetViewModel dataSheetViewModel )
    {
      this.dataSheetViewModel = dataSheetViewModel;
    }

    public bool CanExecute( object parameter )
    {
      return true;
    }

    /// <summary>
    /// CanExecute always returns true, so this event stores no handlers and no requery is ever
    /// raised.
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
        DefaultExt = ".ds",
        Filter = "Datenblätter|*.ds;*.dsxml",
        InitialDirectory = Path.Combine(Setup.LandeBexFolder, "datasheets")
      };

      bool? result = openFileDialog.ShowDialog( );
      if (result == true)
      {
        string filename = openFileDialog.FileName;

        if (MessageBox.Show( "Alle vorhandenen Datenblätter werden überschrieben! Trotzdem laden?", "", MessageBoxButton.OKCancel, MessageBoxImage.Warning ) != MessageBoxResult.OK)
          return;

        List<DataSheet> datasheets;
        try
        {
          // The comparison is exact and case-sensitive: "a.dsxml" goes to the XML serializer,
          // while "a.DSXML" or "a.ds" falls through to the binary reader.
          if (Path.GetExtension( filename ) == ".dsxml")
            datasheets = Serializer.DeSerializeObject<List<Models.DataSheet> >( filename );
          else
            datasheets = BinarySerializer.ReadFromBinaryFile<List<DataSheet>>( filename );
        }
        catch (Exception ex)
        {
          MessageBox.Show( "Datenblätter konnten nicht geladen werden: " + ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error );
          return;
        }

        ObservableCollection<DataSheet> datasheetobservable = new ObservableCollection<DataSheet>();
        foreach (DataSheet data in datasheets)
        {
          datasheetobservable.Add( data );
        }

        // The previous collection is replaced, not merged, so every earlier data sheet is dropped.
        this.dataSheetViewModel.MainViewModel.DataSheets = datasheetobservable;
      }
    }
  }
}
