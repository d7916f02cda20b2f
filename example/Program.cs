// Example host: does the Evvinor host's part for the DevicePodcast plug-in and no more,
// on devices that are folders of this PC (see README).
using System;
using System.Collections.Generic;
using System.Windows;
using Evvinor.HostStandIn;
using Evvinor.Interface.Device;

namespace DevicePodcast.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: DevicePodcast.Example <device folder> [MSC|Physical|MODEM] [<device folder> <mode>]...");
                return;
            }

            Application app = new Application();
            List<StandInDeviceHost> deviceHosts = new List<StandInDeviceHost>();
            for (int i = 0; i < args.Length; i += 2)
            {
                ConnectionMode mode = i + 1 < args.Length ? (ConnectionMode)Enum.Parse(typeof(ConnectionMode), args[i + 1], true) : ConnectionMode.MSC;
                deviceHosts.Add(new StandInDeviceHost(args[i], mode));
            }
            StandInPluginHost pluginHost = new StandInPluginHost(deviceHosts);
            app.Run(new HostWindow(pluginHost, deviceHosts));
        }
    }
}
