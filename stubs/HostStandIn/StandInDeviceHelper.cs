// Stand-in for the Evvinor host (device helper): works on the device's storage folders and answers each call
// synchronously on the calling thread. MSC device paths are PC paths; Physical and MODEM device paths are
// relative to the storage folder ("\Podcast\Channel\a.mp3"). As the host does for a connected device, it raises
// FileEvent ADD on the UI thread for each file that appears on a storage, whoever writes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Evvinor.Interface.Device;
using Evvinor.Interface.Multimedia;

namespace Evvinor.HostStandIn
{
    public class StandInDeviceHelper : IDeviceHelper
    {
        private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();

        public StandInDeviceHelper(IDeviceInfo device)
        {
            this.Device = device;
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            foreach (IDeviceConnectionInfo conn in device.DeviceConnectionList)
            {
                FileSystemWatcher watcher = new FileSystemWatcher(conn.Drive) { IncludeSubdirectories = true };
                watcher.Created += (sender, e) => dispatcher.BeginInvoke(new Action(() =>
                    this.FileEvent?.Invoke(this, new FileServiceEventArgs { EventMode = EventMode.ADD, FileInfo = MakeFileInfo(conn, e.FullPath) })));
                watcher.EnableRaisingEvents = true;
                this._watchers.Add(watcher);
            }
        }

        public IDeviceInfo Device { get; private set; }
        public string DeviceName => this.Device.DisplayName;
        public event EventHandler<FileServiceEventArgs> FileEvent;

        public bool IsDriveReady(IDeviceConnectionInfo conn)
        {
            return Directory.Exists(conn.Drive);
        }

        public string GetCurrentTask()
        {
            return null;
        }

        // The storages of the stand-in device hold podcasts only, in their "Podcast" folder.
        public string GetDefaultFolderFromMediaType(IDeviceConnectionInfo conn, EMediaType mediaType, VolumeInfo volume)
        {
            return ToDevicePath(conn, conn.Drive + "Podcast");
        }

        public string IsExistFileInDevice(IDeviceConnectionInfo conn, string deviceFolder, string fileName, bool searchSubFolders, bool localCopy)
        {
            string folder = ToPCPath(conn, deviceFolder);
            if (!Directory.Exists(folder))
            {
                return string.Empty;
            }
            string found = Directory.GetFiles(folder, fileName, searchSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).FirstOrDefault();
            if (found == null)
            {
                return string.Empty;
            }
            return localCopy ? found : ToDevicePath(conn, found);
        }

        public string IsExistFileInDevice(IDeviceConnectionInfo conn, EContentsType contentsType, string fileName, bool searchSubFolders, bool localCopy)
        {
            return this.IsExistFileInDevice(conn, this.GetDefaultFolderFromMediaType(conn, EMediaType.PODCAST, conn.VolumeInfo), fileName, searchSubFolders, localCopy);
        }

        public void ListAllFiles(IDeviceConnectionInfo conn, EContentsType contentsType, ExecCallback callback)
        {
            string folder = ToPCPath(conn, this.GetDefaultFolderFromMediaType(conn, EMediaType.PODCAST, conn.VolumeInfo));
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    Call(callback, CallStatus.End, MakeFileInfo(conn, file));
                }
            }
            Call(callback, CallStatus.Finished);
        }

        public void UploadFolder(IDeviceConnectionInfo conn, string deviceFolder, string pcFolder, string extensions, ExecCallback callback, bool showProgress)
        {
            string folder = ToPCPath(conn, deviceFolder).TrimEnd(Path.DirectorySeparatorChar);
            if (Directory.Exists(folder))
            {
                foreach (string extension in extensions.Split(','))
                {
                    foreach (string file in Directory.GetFiles(folder, "*." + extension.Trim(), SearchOption.AllDirectories))
                    {
                        string target = Path.Combine(pcFolder, file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target, true);
                    }
                }
            }
            Call(callback, CallStatus.End);
            Call(callback, CallStatus.Finished);
        }

        public void GetMetaDataForMTP(IDeviceConnectionInfo conn, string devicePath, ExecCallback callback)
        {
            StandInMetaDataInfo metaData = new StandInMetaDataInfo(devicePath, new FileInfo(ToPCPath(conn, devicePath)));
            if (callback != null)
            {
                callback(new CallbackInfo { Status = CallStatus.Running, MetaDataInfo = metaData });
            }
            Call(callback, CallStatus.End);
        }

        public void Delete(IDeviceConnectionInfo conn, string devicePath, object userState, ExecCallback callback)
        {
            string path = ToPCPath(conn, devicePath);
            bool isFolder = Directory.Exists(path);
            string[] files = isFolder ? Directory.GetFiles(path, "*", SearchOption.AllDirectories)
                : File.Exists(path) ? new string[] { path } : new string[0];
            foreach (string file in files)
            {
                FileInfo_ fileInfo = MakeFileInfo(conn, file);
                if (!Call(callback, CallStatus.Delete, fileInfo))
                {
                    return;
                }
                File.Delete(file);
                Call(callback, CallStatus.Deleted, fileInfo);
            }
            if (isFolder)
            {
                Directory.Delete(path, true);
            }
            Call(callback, CallStatus.End);
            Call(callback, CallStatus.Finished);
        }

        public void TransferToDevice(IDeviceConnectionInfo conn, string[] sources, string deviceFolder, ExecCallback callback, bool showProgress,
            UserFileOverwriteDialog overwrite = UserFileOverwriteDialog.Auto)
        {
            string folder = ToPCPath(conn, deviceFolder);
            Directory.CreateDirectory(folder);
            for (int i = 0; i < sources.Length; i++)
            {
                string target = CopyFile(sources[i], folder);
                if (target == null)
                {
                    continue;
                }
                FileInfo_ fileInfo = MakeFileInfo(conn, target);
                if (!Call(callback, CallStatus.AddFile, fileInfo) || !Call(callback, CallStatus.Progress, null, (i + 1) * 100 / sources.Length))
                {
                    return;
                }
            }
            Call(callback, CallStatus.End);
            Call(callback, CallStatus.Finished);
            Call(callback, CallStatus.Completed);
        }

        public void TransferToPC(IDeviceConnectionInfo conn, string[] devicePaths, int option, string pcFolder, ExecCallback callback, bool showProgress)
        {
            Directory.CreateDirectory(pcFolder);
            for (int i = 0; i < devicePaths.Length; i++)
            {
                string target = string.IsNullOrEmpty(devicePaths[i]) ? null : CopyFile(ToPCPath(conn, devicePaths[i]), pcFolder);
                if (target == null)
                {
                    continue;
                }
                FileInfo_ fileInfo = MakeFileInfo(null, target);
                if (!Call(callback, CallStatus.AddFile, fileInfo) || !Call(callback, CallStatus.Progress, null, (i + 1) * 100 / devicePaths.Length))
                {
                    return;
                }
            }
            Call(callback, CallStatus.End);
            Call(callback, CallStatus.Finished);
            Call(callback, CallStatus.Completed);
        }

        // Copies a PC file into a folder and returns the new path; null when there is no such file.
        // A file that is already there (a channel xml found by IsExistFileInDevice) is not copied onto itself.
        private static string CopyFile(string source, string folder)
        {
            if (!File.Exists(source))
            {
                return null;
            }
            string target = Path.Combine(folder, Path.GetFileName(source));
            if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(source, target, true);
            }
            return target;
        }

        private static bool Call(ExecCallback callback, CallStatus status, FileInfo_ fileInfo = null, long current = 0)
        {
            return callback == null || callback(new CallbackInfo { Status = status, FileInfo = fileInfo, Current = current });
        }

        // conn null: a PC file, its path stays a PC path.
        private static FileInfo_ MakeFileInfo(IDeviceConnectionInfo conn, string pcPath)
        {
            FileInfo file = new FileInfo(pcPath);
            return new FileInfo_
            {
                Path = conn == null ? pcPath : ToDevicePath(conn, pcPath),
                IsDirectory = Directory.Exists(pcPath),
                Size = file.Exists ? file.Length : 0,
                ModifiedTime = file.LastWriteTime,
                ConInfo = conn
            };
        }

        private static string ToPCPath(IDeviceConnectionInfo conn, string devicePath)
        {
            if (conn.ConnectionMode == ConnectionMode.MSC)
            {
                return devicePath;
            }
            return conn.Drive + devicePath.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string ToDevicePath(IDeviceConnectionInfo conn, string pcPath)
        {
            if (conn.ConnectionMode == ConnectionMode.MSC)
            {
                return pcPath;
            }
            return "\\" + pcPath.Substring(conn.Drive.Length).Replace(Path.DirectorySeparatorChar, '\\');
        }
    }
}
