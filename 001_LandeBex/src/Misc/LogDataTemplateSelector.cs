/*
 * Picks the WPF data template for each log Message shown in an items control, choosing by the
 * message's Status and by whether the shared MainViewModel is in admin mode. Templates are looked
 * up by resource key from the container element, so all six keys must be reachable from that
 * element's resource scope.
 */
using LandeBex.Models;
using LandeBex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using static LandeBex.Models.Message;

namespace LandeBex.Misc
{
    public class LogDataTemplateSelector : DataTemplateSelector
    {
        private MainViewModel mainViewModel;

        public LogDataTemplateSelector(MainViewModel mainViewModel) : base()
        {
            this.mainViewModel = mainViewModel;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            Message cc = item as Message;

            // AdminMode is read on every call rather than stored, so each selection uses the mode
            // current at that moment.
            if(mainViewModel.AdminMode)
            {
                switch (cc.Status)
                {
                    case MessageStatus.sent:
                        return element.FindResource("SentDataAdminTemplate") as DataTemplate;
                    case MessageStatus.received:
                        return element.FindResource("ReceivedDataAdminTemplate") as DataTemplate;
                    // Any status other than sent or received, including values added to
                    // MessageStatus later, falls through to the error template.
                    default:
                        return element.FindResource("ErrorDataAdminTemplate") as DataTemplate;
                }
            }
            switch (cc.Status)
            {
                case MessageStatus.sent:
                    return element.FindResource("SentDataTemplate") as DataTemplate;
                case MessageStatus.received:
                    return element.FindResource("ReceivedDataTemplate") as DataTemplate;
                default:
                    return element.FindResource("ErrorDataTemplate") as DataTemplate;
            }
        }
    }
}
