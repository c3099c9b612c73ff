// Stand-in for MaterialDesignThemes.Wpf.Snackbar: a bar that shows the messages of its
// MessageQueue one after another, each for a few seconds, with an action button when the message
// has one. Colours follow the message's severity.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf.Enums;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Unlike the MaterialDesignThemes Snackbar, which is a templated Control, this stub is a
    /// Border that builds its text and action button in code and checks its queue every 250 ms.
    /// </summary>
    public class Snackbar : Border
    {
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register("MessageQueue", typeof(SnackbarMessageQueue), typeof(Snackbar));

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        private readonly TextBlock text = new TextBlock { Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        private readonly Button action = new Button { Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        private Action actionHandler;
        private DateTime shownUntil;

        public Snackbar()
        {
            DockPanel.SetDock(action, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(action);
            panel.Children.Add(text);
            Child = panel;
            Padding = new Thickness(12, 6, 12, 6);
            Visibility = Visibility.Collapsed;

            // The action runs and its message goes away at once.
            action.Click += (s, e) => { actionHandler?.Invoke(); shownUntil = DateTime.MinValue; };
            timer.Tick += (s, e) => ShowNext();
            Loaded += (s, e) => timer.Start();
            Unloaded += (s, e) => timer.Stop();
        }

        private void ShowNext()
        {
            if (DateTime.Now < shownUntil)
                return;

            SnackbarMessageQueue.Message message = MessageQueue?.TryDequeue();
            if (message == null)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            text.Text = Convert.ToString(message.Content);
            action.Content = message.ActionContent;
            action.Visibility = message.ActionContent == null ? Visibility.Collapsed : Visibility.Visible;
            actionHandler = message.ActionHandler;
            Background = SeverityBrush(message.Severity);
            Visibility = Visibility.Visible;
            // A message with an action stays longer, so there is time to press it.
            shownUntil = DateTime.Now.AddSeconds(message.ActionContent == null ? 3 : 8);
        }

        private static Brush SeverityBrush(SeverityEnum severity)
        {
            switch (severity)
            {
                case SeverityEnum.Info: return Brushes.SteelBlue;
                case SeverityEnum.Success: return Brushes.ForestGreen;
                case SeverityEnum.Warning: return Brushes.DarkOrange;
                case SeverityEnum.Error: return Brushes.Firebrick;
                default: return new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32));
            }
        }
    }
}
