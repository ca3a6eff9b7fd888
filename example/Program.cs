/*
 * Example host: the host client's part and no more. It shows both panels for one machine id (the
 * first argument, "local" by default) and the notifications the panels send to the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Messaging;
using PC.Common;

namespace DormeDor.Example
{
    /// <summary>
    /// Example host that shows both panels side by side for one machine, with a notice line along
    /// the bottom. It registers once per eNotifyType on the default messenger, using the type as
    /// token as IMessengerEx.Send does. Each notification is posted through the window's
    /// dispatcher, because panels may send from agent threads. Only the latest notification stays
    /// shown, with its time, token, sender, target and text.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string machineId = args.Length > 0 ? args[0] : "local";

            UniformGrid panels = new UniformGrid() { Columns = 2 };
            panels.Children.Add(new GroupBox() { Header = "域名恶意解析防护", Content = new DormeDor.Web.HostProtect.MainUI(machineId) });
            panels.Children.Add(new GroupBox() { Header = "高级防护", Content = new DormeDor.ToolBox.High.MainUI(machineId) });

            TextBlock notice = new TextBlock() { Margin = new Thickness(10) };
            DockPanel root = new DockPanel();
            DockPanel.SetDock(notice, Dock.Bottom);
            root.Children.Add(notice);
            root.Children.Add(panels);

            Window window = new Window() { Title = "服务器防护 - " + machineId, Content = root, Width = 900, Height = 500 };

            foreach (eNotifyType type in Enum.GetValues(typeof(eNotifyType)))
            {
                eNotifyType token = type;
                Messenger.Default.Register<NotificationMessage>(window, token, message => window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    notice.Text = string.Format("{0:HH:mm:ss} {1}：{2} {3} {4}", DateTime.Now, token, message.Sender, message.Target, message.Notification);
                })));
            }

            new Application().Run(window);
        }
    }
}
