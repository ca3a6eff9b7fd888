/*
 * The client's message box, its modal sub-dialog and the loading mask shown over a panel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PC.Common
{
    public static class MessageBox
    {
        const string Caption = "提示";

        public static MessageBoxResult Show(string text)
        {
            return Show(null, text, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(Window owner, string text)
        {
            return Show(owner, text, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(Window owner, string text, MessageBoxButton button)
        {
            if (owner == null)
            {
                return System.Windows.MessageBox.Show(text, Caption, button);
            }
            return System.Windows.MessageBox.Show(owner, text, Caption, button);
        }
    }

    public static class DialogHelper
    {
        /// <summary>
        /// Shows the content in a modal window with the view model as DataContext and a Save
        /// button. It ends when the view model sets DialogResult, or when it is closed, which runs
        /// ClosedCommand; the result is the view model's DialogResult.
        /// </summary>
        public static bool? ShowSubDialog(FrameworkElement content, string title, DialogViewModel vm, Window owner, bool canResize)
        {
            Button save = new Button() { Content = "保存", Command = vm.SaveCommand, MinWidth = 75, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(save, Dock.Bottom);
            panel.Children.Add(save);
            panel.Children.Add(content);

            Window win = new Window()
            {
                Title = title,
                Content = panel,
                DataContext = vm,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = canResize ? ResizeMode.CanResize : ResizeMode.NoResize,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };

            bool closing = false;
            PropertyChangedEventHandler onResult = (s, e) =>
            {
                if (e.PropertyName == "DialogResult" && vm.DialogResult != null && !closing)
                {
                    win.Close();
                }
            };
            vm.PropertyChanged += onResult;
            win.Closing += (s, e) =>
            {
                closing = true;
                if (vm.DialogResult == null)
                {
                    vm.ClosedCommand.Execute(null);
                }
            };

            win.ShowDialog();
            vm.PropertyChanged -= onResult;
            return vm.DialogResult;
        }
    }

    /// <summary>
    /// Loading mask: covers the panel and shows the DataContext's MaskMessage.
    /// </summary>
    public class JLoadingView : UserControl
    {
        public JLoadingView()
        {
            TextBlock text = new TextBlock()
            {
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            text.SetBinding(TextBlock.TextProperty, new Binding("MaskMessage"));

            Grid grid = new Grid() { Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0)) };
            grid.Children.Add(text);
            Content = grid;
        }
    }
}
