/*
 * Attached behavior that keeps an ItemsControl showing its newest entry: while the control is
 * loaded it listens to the ItemsSource's change notifications, and on each add it brings the
 * container of the last item into view. Subscribing on Loaded and unsubscribing on Unloaded ties
 * the handler's lifetime to the control being in the visual tree.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace LandeBex.Misc
{
    public class ScrollOnNewItem : Behavior<ItemsControl>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnLoaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnLoaded;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // ItemsSource is checked only at load time; a source without change notifications gets
            // no handler, and one assigned later is not picked up until the next Loaded.
            if (!(AssociatedObject.ItemsSource is INotifyCollectionChanged incc))
            {
                return;
            }

            incc.CollectionChanged += OnCollectionChanged;
        }

        private void OnUnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!(AssociatedObject.ItemsSource is INotifyCollectionChanged incc))
            {
                return;
            }

            incc.CollectionChanged -= OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //if an item is added, scroll into view
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                int count = AssociatedObject.Items.Count;
                if (count == 0) { return; }
                // Scrolls to the last item in the view rather than the entries in e.NewItems, so
                // an insert in the middle still scrolls to the end.
                object objectToScrollTo = AssociatedObject.Items[count - 1];

                // ContainerFromItem gives no container when the item has not been generated, for
                // example under virtualization, and then nothing scrolls.
                if (!(AssociatedObject.ItemContainerGenerator.ContainerFromItem(objectToScrollTo) is FrameworkElement container))
                {
                    return;
                }

                container.BringIntoView();
            }
        }
    }
}
