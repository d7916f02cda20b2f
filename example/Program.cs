// Example host: does the Evvinor host's part for the DevicePodcast plug-in and no more,
// on a device that is a folder of this PC (see README).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Evvinor.HostStandIn;
using Evvinor.Interface.Device;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Plugin.DevicePodcast;

namespace DevicePodcast.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: DevicePodcast.Example <device folder> [MSC|Physical|MODEM]");
                return;
            }
            ConnectionMode mode = args.Length > 1 ? (ConnectionMode)Enum.Parse(typeof(ConnectionMode), args[1], true) : ConnectionMode.MSC;

            Application app = new Application();
            StandInDeviceHost deviceHost = new StandInDeviceHost(args[0], mode);
            StandInPluginHost pluginHost = new StandInPluginHost(deviceHost);
            DevicePodcastPlugin plugin = new DevicePodcastPlugin(pluginHost, deviceHost);
            plugin.LoadPlugin();

            TextBox feedUrl = new TextBox { Width = 500 };
            Button send = new Button { Content = "Send podcast to device" };
            send.Click += (s, e) =>
            {
                SendPodcastChannel channel = new SendPodcastChannel();
                channel.FeedUri = feedUrl.Text;
                channel.IsSubscription = true;
                channel.DeviceConnectionInfo = deviceHost.DeviceHelper.Device.DeviceConnectionList[0];
                plugin.OnReceivePluginMessage(channel);
            };
            StackPanel feedPanel = new StackPanel { Orientation = Orientation.Horizontal };
            feedPanel.Children.Add(feedUrl);
            feedPanel.Children.Add(send);

            TextBlock statusBar = new TextBlock();
            statusBar.SetBinding(TextBlock.TextProperty, new Binding("StatusBarMessage") { Source = plugin });

            DockPanel dock = new DockPanel();
            DockPanel.SetDock(pluginHost.MainMenu.Menu, Dock.Top);
            DockPanel.SetDock(feedPanel, Dock.Top);
            DockPanel.SetDock(statusBar, Dock.Bottom);
            dock.Children.Add(pluginHost.MainMenu.Menu);
            dock.Children.Add(feedPanel);
            dock.Children.Add(statusBar);
            dock.Children.Add(plugin.MainView);

            Window window = new Window { Title = plugin.PluginName, Width = 1100, Height = 700, Content = dock };
            window.Closing += (s, e) =>
            {
                plugin.IsReadyToClose();
                plugin.UnloadPlugin();
                plugin.Dispose();
            };
            app.Run(window);
        }
    }
}
