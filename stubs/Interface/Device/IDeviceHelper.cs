// Stand-in for the Evvinor host (Evvinor.Interface.Device): a connected device and the helper that works on it.
using System;
using System.Collections.Generic;
using Evvinor.Interface.Multimedia;

namespace Evvinor.Interface.Device
{
    public interface IDeviceInfo
    {
        string DisplayName { get; }
        bool IsDummyDevice { get; }
        List<IDeviceConnectionInfo> DeviceConnectionList { get; }
    }

    public interface IDeviceConnectionInfo
    {
        ConnectionMode ConnectionMode { get; }
        bool CanBeBrowsed { get; }
        VolumeInfo VolumeInfo { get; }
        string Drive { get; }
    }

    public interface IDeviceHelper
    {
        IDeviceInfo Device { get; }
        string DeviceName { get; }
        event EventHandler<FileServiceEventArgs> FileEvent;

        bool IsDriveReady(IDeviceConnectionInfo conn);
        string GetCurrentTask();
        string GetDefaultFolderFromMediaType(IDeviceConnectionInfo conn, EMediaType mediaType, VolumeInfo volume);
        string IsExistFileInDevice(IDeviceConnectionInfo conn, string deviceFolder, string fileName, bool searchSubFolders, bool localCopy);
        string IsExistFileInDevice(IDeviceConnectionInfo conn, EContentsType contentsType, string fileName, bool searchSubFolders, bool localCopy);
        void ListAllFiles(IDeviceConnectionInfo conn, EContentsType contentsType, ExecCallback callback);
        void UploadFolder(IDeviceConnectionInfo conn, string deviceFolder, string pcFolder, string extensions, ExecCallback callback, bool showProgress);
        void GetMetaDataForMTP(IDeviceConnectionInfo conn, string devicePath, ExecCallback callback);
        void Delete(IDeviceConnectionInfo conn, string devicePath, object userState, ExecCallback callback);
        void TransferToDevice(IDeviceConnectionInfo conn, string[] sources, string deviceFolder, ExecCallback callback, bool showProgress,
            UserFileOverwriteDialog overwrite = UserFileOverwriteDialog.Auto);
        void TransferToPC(IDeviceConnectionInfo conn, string[] devicePaths, int option, string pcFolder, ExecCallback callback, bool showProgress);
    }

    public interface IDeviceCenter
    {
        List<IDeviceInfo> Devices { get; }
        IDeviceHelper GetDeviceHelper(IDeviceInfo device);
    }
}
