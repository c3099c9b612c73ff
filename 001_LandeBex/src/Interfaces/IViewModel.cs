using LandeBex.ViewModels;
using System;

namespace LandeBex.Interfaces
{
    /// <summary>
    /// A view model that shows the progress of a long device job and closes its view at the end.
    /// </summary>
    public interface IViewModel
    {
        int Progress { get; set; }
        MainViewModel MainViewModel { get; }
        Action CloseAction { get; }
    }
}
