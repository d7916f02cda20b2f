// Stand-in for the Evvinor host (the PC side of drag and drop): a channel folder of the PC dragged onto a device.
// The device plug-in puts the chosen storage in CallbackParam and calls DoDrop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvinor.Interface.Device;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Util;

namespace Evvinor.HostStandIn
{
    public class StandInPCDropObject : IDropCallBackObject
    {
        private readonly IDeviceCenter _deviceCenter;
        private readonly string _folder;

        public StandInPCDropObject(IDeviceCenter deviceCenter, string folder)
        {
            this._deviceCenter = deviceCenter;
            this._folder = folder;
        }

        public DragFromType DragFrom => DragFromType.FromPC;
        public Action<IEnumerable<string>> FileRegisterCallback { get; set; }
        public object CallbackParam { get; set; }

        // Copies the folder's files with the storage's device helper into a folder of the same name in the storage's
        // podcast folder, then hands the copied files to FileRegisterCallback.
        public bool DoDrop()
        {
            IDeviceConnectionInfo conn = (IDeviceConnectionInfo)this.CallbackParam;
            IDeviceHelper deviceHelper = this._deviceCenter.GetDeviceHelper(
                this._deviceCenter.Devices.First(device => device.DeviceConnectionList.Contains(conn)));
            string podcastFolder = deviceHelper.GetDefaultFolderFromMediaType(conn, EMediaType.PODCAST, conn.VolumeInfo);
            List<string> files = new List<string>();
            deviceHelper.TransferToDevice(conn, Directory.GetFiles(this._folder), podcastFolder.TrimEnd('\\') + "\\" + Path.GetFileName(this._folder),
                info =>
                {
                    if (info.Status == CallStatus.AddFile)
                    {
                        files.Add(info.FileInfo.Path);
                    }
                    return true;
                }, true);
            this.FileRegisterCallback?.Invoke(files);
            return true;
        }
    }
}
