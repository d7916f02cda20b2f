// Stand-in for the Evvinor host (device host): a device that is a folder on the PC, each sub-folder one storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;

namespace Evvinor.HostStandIn
{
    public class StandInDeviceHost : IDeviceHost
    {
        public StandInDeviceHost(string deviceFolder, ConnectionMode mode)
        {
            this.DeviceHelper = new StandInDeviceHelper(new StandInDevice(deviceFolder, mode));
        }

        public IDeviceHelper DeviceHelper { get; private set; }
        public bool IsModemListing => true;
        public IDeviceConnectionInfo SelectConnectionInfo => null;
    }

    public class StandInDevice : IDeviceInfo
    {
        public StandInDevice(string deviceFolder, ConnectionMode mode)
        {
            DirectoryInfo folder = new DirectoryInfo(deviceFolder);
            this.DisplayName = folder.Name;
            this.DeviceConnectionList = folder.GetDirectories()
                .OrderBy(storage => storage.Name, StringComparer.OrdinalIgnoreCase)
                .Select(storage => (IDeviceConnectionInfo)new StandInConnection(storage, mode))
                .ToList();
        }

        public string DisplayName { get; private set; }
        public bool IsDummyDevice => false;
        public List<IDeviceConnectionInfo> DeviceConnectionList { get; private set; }
    }

    public class StandInConnection : IDeviceConnectionInfo
    {
        public StandInConnection(DirectoryInfo storage, ConnectionMode mode)
        {
            this.ConnectionMode = mode;
            this.VolumeInfo = storage.Name.Equals("Internal", StringComparison.OrdinalIgnoreCase) ? VolumeInfo.Internal : VolumeInfo.External;
            this.Drive = storage.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public ConnectionMode ConnectionMode { get; private set; }
        public bool CanBeBrowsed => true;
        public VolumeInfo VolumeInfo { get; private set; }
        public string Drive { get; private set; }
    }
}
