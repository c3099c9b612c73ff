using LandeBex.Cultures;
using LandeBex.ViewModels;
using System;
using System.Windows.Input;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace LandeBex.Commands
{
    /// <summary>
    /// Switches the interface language: 0 is German, 1 English, 2 Chinese, 3 Korean.
    /// </summary>
    public class LanguageCommand : ICommand
    {
        #region Variables and Properties

        private MainViewModel mainViewModel;

        #endregion Variables and Properties

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        #region Constructor

        public LanguageCommand(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        #endregion Constructor

        #region Methods

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            try
            {
                CultureResources cultureResources = new CultureResources();

                CultureInfo newCulture = null;

                // Any other number leaves newCulture null, so nothing changes. A value that cannot
                // be converted to an integer throws and is shown as a snackbar message.
                Int32 parameterValue = Convert.ToInt32(parameter);

                switch (parameterValue)
                {
                    case 0:
                        newCulture = CultureResources.SupportedCultures.SingleOrDefault(sc => sc.Name == "de-DE");
                        break;

                    case 1:
                        newCulture = CultureResources.SupportedCultures.SingleOrDefault(sc => sc.Name == "en-US");
                        break;

                    case 2:
                        newCulture = CultureResources.SupportedCultures.SingleOrDefault(sc => sc.Name == "zh-CN");
                        break;

                    case 3:
                        newCulture = CultureResources.SupportedCultures.SingleOrDefault(sc => sc.Name == "ko-KR");
                        break;
                }

                if (newCulture != null)
                {
                    CultureResources.ChangeCulture(newCulture);

                    // The culture is applied to the resources first and then to this thread. The
                    // stored Language index changes only when the culture was found.
                    Thread.CurrentThread.CurrentUICulture = newCulture;

                    mainViewModel.Language = parameterValue;
                }
            }
            catch (Exception e)
            {
                mainViewModel.snackbarMessage(e);
            }
        }

        #endregion Methods
    }
}
