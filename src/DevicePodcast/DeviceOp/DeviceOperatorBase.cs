/*
 * Serves as the base for a device's podcast operations. It chooses a subclass from the connection
 * mode, sorts the device's browsable connections into one internal and two external storage slots,
 * and copies channel and episode files between the device and the PC. Progress tasks are
 * registered with the host's ProgressManager under increasing integer indexes, and SetTaskProgress
 * and EndTask find them by those indexes. Transfers run on thread-pool workers that hold
 * _transferLock. Each worker posts the device helper call to the WPF dispatcher and then blocks on
 * _transferWaitHandler until TransferingCallback reports Completed or Aborted. Added file paths
 * collect in _transfered until EndTransfer passes them to the caller's callback on the dispatcher
 * and clears the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using Evvinor.Interface.Device;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Util;
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast.DeviceOp
{
    public abstract class DeviceOperatorBase
    {
        /// <summary>
        /// Receives the paths of the non-directory files that were reported as added during the
        /// transfer job.
        /// </summary>
        public delegate void TransferEndCallback(List<string> transferredFileList);

        /// <summary>
        /// Local working root, under the system temp folder, for copies of device files;
        /// GetLocalRootPath builds per-device, per-storage folders below it.
        /// </summary>
        public static string LocalPodcastTempRoot = PathStringHelper.AppendPath(Path.GetTempPath(), "EvvinorDevicePodcast");
        protected const int Default_Timeout = 300000;

        protected DevicePodcastVM _vm;
        /// <summary>
        /// The handle is manual-reset, so it stays signalled until the next transfer resets it
        /// before starting.
        /// </summary>
        protected EventWaitHandle _transferWaitHandler = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// This list is shared by every transfer and is filled from TransferingCallback. Only
        /// EndTransfer, or PrepareAndPlay's dispatcher action, empties it.
        /// </summary>
        protected List<string> _transfered = new List<string>();
        // One transfer job at a time: the jobs share _transferWaitHandler and _transfered.
        private readonly object _transferLock = new object();
        /// <summary>
        /// _tasks, _completeTitles and _lastTaskIndex are read and written only under lock(_tasks).
        /// </summary>
        private Dictionary<int, ITaskProvider> _tasks = new Dictionary<int, ITaskProvider>();
        /// <summary>
        /// Stores the title a task shows on success when EndTask is given no title of its own.
        /// </summary>
        private Dictionary<int, string> _completeTitles = new Dictionary<int, string>();
        /// <summary>
        /// This value is pre-incremented before use, so the first task gets index 1.
        /// </summary>
        private int _lastTaskIndex = 0;

        protected DeviceOperatorBase(DevicePodcastVM vm)
        {
            _vm = vm;
            Init();
        }

        /// <summary>
        /// The first browsable connection with a MODEM, MSC or Physical mode decides the subclass,
        /// and browsable connections in other modes are skipped. For example, [MSC not browsable,
        /// Physical browsable] gives DeviceOperatorMTP. With no match the result is null.
        /// </summary>
        public static DeviceOperatorBase CreateInstance(DevicePodcastVM vm)
        {
            foreach (IDeviceConnectionInfo conn in vm.Plugin.DeviceHelper.Device.DeviceConnectionList)
            {
                if (!conn.CanBeBrowsed)
                    continue;

                switch (conn.ConnectionMode)
                {
                    case ConnectionMode.MODEM: return new DeviceOperatorModem(vm);
                    case ConnectionMode.MSC: return new DeviceOperatorUMS(vm);
                    case ConnectionMode.Physical: return new DeviceOperatorMTP(vm);
                }
            }
            return null;
        }

        public DevicePodcastPlugin Plugin { get { return _vm.Plugin; } }

        public List<ItemPodcast> Podcasts { get { return _vm.Podcasts; } }

        /// <summary>
        /// The three slots are filled by Init, and the storage methods below map them to and from
        /// EStorageType.
        /// </summary>
        public IDeviceConnectionInfo DevInfo_Internal { get; private set; }
        public IDeviceConnectionInfo DevInfo_External_1 { get; private set; }
        public IDeviceConnectionInfo DevInfo_External_2 { get; private set; }

        public int DeviceInfoIndex
        {
            get { return Plugin.PluginHost.DeviceCenter.Devices.IndexOf(Plugin.DeviceHelper.Device); }
        }

        public abstract void ListAllPodcastFromDevice();
        public abstract void PlayEpisodes(List<ItemPodcast> episodes);
        protected abstract void PlayFiles(List<ItemPodcast> listEpisodes);
        public abstract void DeletePodcastItems(List<ItemPodcast> deleteItems);
        public abstract bool IsSupportPlaylist();
        public abstract DevicePodcastPlayList GetPlaylistProvider();

        /// <summary>
        /// Init clears the slots and refills them in list order, skipping connections that cannot
        /// be browsed. For example, [External A, Internal B, External C, External D] gives Internal
        /// B, External_1 A and External_2 C, and D is dropped. The constructor calls Init, and
        /// calling it again re-reads the connection list.
        /// </summary>
        public void Init()
        {
            DevInfo_Internal = null;
            DevInfo_External_1 = null;
            DevInfo_External_2 = null;
            foreach (IDeviceConnectionInfo conn in Plugin.DeviceHelper.Device.DeviceConnectionList)
            {
                if (!conn.CanBeBrowsed)
                    continue;

                if (conn.VolumeInfo == VolumeInfo.Internal && DevInfo_Internal == null)
                    DevInfo_Internal = conn;
                else if (conn.VolumeInfo == VolumeInfo.External && DevInfo_External_1 == null)
                    DevInfo_External_1 = conn;
                else if (conn.VolumeInfo == VolumeInfo.External && DevInfo_External_2 == null)
                    DevInfo_External_2 = conn;
            }
        }

        #region Storage
        /// <summary>
        /// Slots are returned in the fixed order internal, first external, second external, leaving
        /// out empty slots and drives the device helper reports as not ready.
        /// </summary>
        public List<IDeviceConnectionInfo> GetAvaliableConnections()
        {
            List<IDeviceConnectionInfo> list = new List<IDeviceConnectionInfo>();
            foreach (IDeviceConnectionInfo conn in new IDeviceConnectionInfo[] { DevInfo_Internal, DevInfo_External_1, DevInfo_External_2 })
            {
                if (conn != null && Plugin.DeviceHelper.IsDriveReady(conn))
                    list.Add(conn);
            }
            return list;
        }

        /// <summary>
        /// Connections are compared by reference in slot order. A connection that is in no slot
        /// gives EStorageType.All.
        /// </summary>
        public EStorageType GetStorageType(IDeviceConnectionInfo conn)
        {
            if (conn == DevInfo_Internal)
                return EStorageType.Internal;
            if (conn == DevInfo_External_1)
                return EStorageType.External_Add1;
            if (conn == DevInfo_External_2)
                return EStorageType.External_Add2;
            return EStorageType.All;
        }

        public IDeviceConnectionInfo GetDevConnectionInfo(EStorageType storageType)
        {
            switch (storageType)
            {
                case EStorageType.Internal: return DevInfo_Internal;
                case EStorageType.External_Add1: return DevInfo_External_1;
                case EStorageType.External_Add2: return DevInfo_External_2;
            }
            return null;
        }

        /// <summary>
        /// This is the connection's position in the device's connection list, the same index that
        /// GetDeviceConnectionInfo reads back from PodcastData.ConnectionInfoIndex.
        /// </summary>
        public int GetConnectionIndex(EStorageType storageType)
        {
            return Plugin.DeviceHelper.Device.DeviceConnectionList.IndexOf(GetDevConnectionInfo(storageType));
        }

        public static IDeviceConnectionInfo GetDeviceConnectionInfo(PodcastData data, IDeviceHelper deviceHelper)
        {
            return deviceHelper.Device.DeviceConnectionList[data.ConnectionInfoIndex];
        }

        public string GetDevRootPath(IDeviceConnectionInfo conn)
        {
            return Plugin.DeviceHelper.GetDefaultFolderFromMediaType(conn, EMediaType.PODCAST, conn.VolumeInfo);
        }

        public string GetDevRootPath(EStorageType storageType)
        {
            return GetDevRootPath(GetDevConnectionInfo(storageType));
        }

        /// <summary>
        /// The path is LocalPodcastTempRoot joined with the device name and the enum's name, for
        /// example "External_Add1" for EStorageType.External_Add1.
        /// </summary>
        public static string GetLocalRootPath(string deviceName, EStorageType storageType)
        {
            return PathStringHelper.AppendPath(LocalPodcastTempRoot, deviceName, storageType.ToString());
        }
        #endregion

        #region Progress
        /// <summary>
        /// The abort handler is attached before the task is published. The index is taken and
        /// stored under the lock, while registration with the ProgressManager happens outside it.
        /// The returned index is the key for SetTaskProgress and EndTask.
        /// </summary>
        public int StartTask(string title, string completeTitle, Action<ITaskProvider> aborted)
        {
            ITaskProvider task = new TaskProvider(title);
            task.Aborted += aborted;
            int index;
            lock (_tasks)
            {
                index = ++_lastTaskIndex;
                _tasks[index] = task;
                _completeTitles[index] = completeTitle;
            }
            Plugin.PluginHost.ProgressManager.RegisterTask(task);
            return index;
        }

        /// <summary>
        /// Returns null for an index that was never issued or has already been released.
        /// </summary>
        private ITaskProvider GetTask(int index)
        {
            lock (_tasks)
            {
                ITaskProvider task;
                _tasks.TryGetValue(index, out task);
                return task;
            }
        }

        public void SetTaskProgress(int index, int progress)
        {
            ITaskProvider task = GetTask(index);
            if (task != null)
                task.Progress = progress;
        }

        /// <summary>
        /// An unknown index returns at once, so ending a task a second time does nothing. On
        /// success the title becomes the given one, or else the stored one, and progress becomes
        /// 100; on failure both are left as they are. The stored title is read before
        /// ReleaseTaskProvider removes it. Every path that gets past the check clears
        /// Plugin.IsLoading.
        /// </summary>
        public void EndTask(int index, bool bSuccess, string completeTitle, Action<ITaskProvider> aborted)
        {
            ITaskProvider task = GetTask(index);
            if (task == null)
                return;

            task.Aborted -= aborted;
            if (bSuccess)
            {
                task.Title = completeTitle ?? _completeTitles[index];
                task.Progress = 100;
            }
            ReleaseTaskProvider(task);
            Plugin.PluginHost.ProgressManager.DeRegisterTask(task);
            Plugin.IsLoading = false;
        }

        public void EndTask(int index, string completeTitle)
        {
            EndTask(index, true, completeTitle, null);
        }

        /// <summary>
        /// The task is matched by reference with a linear search. The loop breaks right after
        /// removing, because continuing to enumerate a dictionary that has just changed would
        /// throw.
        /// </summary>
        public void ReleaseTaskProvider(ITaskProvider task)
        {
            lock (_tasks)
            {
                foreach (KeyValuePair<int, ITaskProvider> pair in _tasks)
                {
                    if (pair.Value == task)
                    {
                        _tasks.Remove(pair.Key);
                        _completeTitles.Remove(pair.Key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every task is deregistered from the host and forgotten without calling Abort on it.
        /// </summary>
        public void RemoveAllTask()
        {
            lock (_tasks)
            {
                foreach (ITaskProvider task in _tasks.Values)
                {
                    Plugin.PluginHost.ProgressManager.DeRegisterTask(task);
                }
                _tasks.Clear();
                _completeTitles.Clear();
            }
        }

        /// <summary>
        /// The handler detaches itself before calling obj.Abort(), so an Aborted event raised by
        /// that call does not run it again. Afterwards it marks the load as cancelled and clears
        /// the loading flags and animation.
        /// </summary>
        protected void Load_Aborted(ITaskProvider obj)
        {
            ReleaseTaskProvider(obj);

            _vm.LoadCanceled = true;
            obj.Aborted -= Load_Aborted;
            Plugin.PluginHost.ProgressManager.DeRegisterTask(obj);
            obj.Abort();

            Plugin.IsLoading = false;
            _vm.IsUsedSideBarLoading = false;
            _vm.ShowLoadingAnimation = false;
        }

        protected void Load_Aborted(int index)
        {
            ITaskProvider task = GetTask(index);
            if (task != null)
                Load_Aborted(task);
        }
        #endregion

        #region Transfer
        /// <summary>
        /// Always returns true. Non-directory AddFile reports are recorded, and Completed or
        /// Aborted wakes the worker waiting in TransferFromDevice or TransferToDevice.
        /// </summary>
        protected bool TransferingCallback(CallbackInfo info)
        {
            if (info.Status == CallStatus.AddFile && !info.FileInfo.IsDirectory)
            {
                _transfered.Add(info.FileInfo.Path);
            }
            else if (info.Status == CallStatus.Completed || info.Status == CallStatus.Aborted)
            {
                _transferWaitHandler.Set();
            }
            return true;
        }

        /// <summary>
        /// The target folder is created first. The handle is reset before the transfer is posted,
        /// so a signal left over from the last transfer cannot end this wait early. The wait has no
        /// timeout and must run off the dispatcher thread, because the posted transfer needs that
        /// thread.
        /// </summary>
        private void TransferFromDevice(IDeviceHelper deviceHelper, IDeviceConnectionInfo conn, string[] sources, string localFolder)
        {
            Directory.CreateDirectory(localFolder);
            _transferWaitHandler.Reset();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                deviceHelper.TransferToPC(conn, sources, 0, localFolder, TransferingCallback, true);
            }));
            _transferWaitHandler.WaitOne();
        }

        /// <summary>
        /// The callback receives the shared list itself, which is cleared right after it returns,
        /// so a callback that keeps the paths must copy them.
        /// </summary>
        private void EndTransfer(TransferEndCallback transferEndCallback)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (transferEndCallback != null)
                    transferEndCallback(_transfered);
                _transfered.Clear();
            }));
        }

        /// <summary>
        /// Files are ordered as the channel XML, then the channel image when there is one, then
        /// every post's media file.
        /// </summary>
        private static string[] GetChannelFiles(PodcastData data)
        {
            List<string> files = new List<string>();
            files.Add(data.ChannelXMLPath);
            if (!string.IsNullOrEmpty(data.ChannelImagePath))
                files.Add(data.ChannelImagePath);
            files.AddRange(data.PostMediaPaths);
            return files.ToArray();
        }

        private static string GetChannelFolderName(PodcastData data)
        {
            return PathStringHelper.GetPathName(PathStringHelper.GetParent(data.ChannelXMLPath));
        }

        /// <summary>
        /// One episode file is copied into localFolder on a worker, and then it is played on the
        /// dispatcher. This path has no EndTransfer, so it clears _transfered itself.
        /// </summary>
        protected void PrepareAndPlay(ItemPodcast episode, string localFolder)
        {
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                lock (_transferLock)
                {
                    TransferFromDevice(Plugin.DeviceHelper, GetDevConnectionInfo(episode.StorageType), new string[] { episode.Metadata.FilePath }, localFolder);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _transfered.Clear();
                        PlayFiles(new List<ItemPodcast> { episode });
                    }));
                }
            });
        }

        /// <summary>
        /// Episodes without Metadata are skipped, every file goes into the one folder, and the
        /// callback runs once after the last transfer.
        /// </summary>
        public void SaveToPC(List<ItemPodcast> episodes, string folder, TransferEndCallback transferEndCallback)
        {
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                lock (_transferLock)
                {
                    foreach (ItemPodcast episode in episodes)
                    {
                        if (episode.Metadata != null)
                            TransferFromDevice(Plugin.DeviceHelper, GetDevConnectionInfo(episode.StorageType), new string[] { episode.Metadata.FilePath }, folder);
                    }
                    EndTransfer(transferEndCallback);
                }
            });
        }

        public void SaveToPC(PodcastDataCollection collection, string szTargetRoot, TransferEndCallback transferEndCallback)
        {
            SaveToPC(Plugin.DeviceHelper, collection, szTargetRoot, transferEndCallback);
        }

        /// <summary>
        /// Each channel goes into its own subfolder of szTargetRoot, named after the folder holding
        /// its XML. Connections are looked up through the given helper, so this can read from a
        /// device other than this plug-in's.
        /// </summary>
        private void SaveToPC(IDeviceHelper deviceHelper, PodcastDataCollection collection, string szTargetRoot, TransferEndCallback transferEndCallback)
        {
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                lock (_transferLock)
                {
                    foreach (PodcastData data in collection)
                    {
                        TransferFromDevice(deviceHelper, GetDeviceConnectionInfo(data, deviceHelper), GetChannelFiles(data),
                            PathStringHelper.AppendPath(szTargetRoot, GetChannelFolderName(data)));
                    }
                    EndTransfer(transferEndCallback);
                }
            });
        }

        /// <summary>
        /// Copies the channels of another device of this PC onto this device's storage conn.
        /// </summary>
        public void SaveToDevice(PodcastDataObject podcastDatas, IDeviceConnectionInfo conn, TransferEndCallback transferEndCallback, DragFromType source)
        {
            // The source device is looked up by index on the calling thread before the work is
            // queued.
            IDeviceInfo sourceDevice = Plugin.PluginHost.DeviceCenter.Devices[podcastDatas.SourceDeviceIndex];
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                lock (_transferLock)
                {
                    SaveToDevice(podcastDatas.Datas, sourceDevice, conn, transferEndCallback);
                }
            });
        }

        /// <summary>
        /// UMS: the storage is a drive, so the files go straight from the source device into its podcast folder.
        /// </summary>
        public virtual void SaveToDevice(PodcastDataCollection collection, IDeviceInfo devInfoSouce, IDeviceConnectionInfo connInfoDestination, TransferEndCallback transferEndCallback)
        {
            // The destination folder is the podcast root of connInfoDestination on this device,
            // and the source helper does the reading.
            SaveToPC(Plugin.PluginHost.DeviceCenter.GetDeviceHelper(devInfoSouce), collection, GetDevRootPath(connInfoDestination), transferEndCallback);
        }

        /// <summary>
        /// Each channel is copied to the podcast root plus its channel folder name, with one wait
        /// per channel. Because this takes no lock and blocks on WaitOne, it must run on a worker
        /// and not on the dispatcher thread.
        /// </summary>
        protected void TransferToDevice(PodcastDataCollection collection, IDeviceConnectionInfo conn, TransferEndCallback transferEndCallback)
        {
            foreach (PodcastData data in collection)
            {
                string destFolder = PathStringHelper.AppendPath(GetDevRootPath(conn), GetChannelFolderName(data));
                _transferWaitHandler.Reset();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Plugin.DeviceHelper.TransferToDevice(conn, GetChannelFiles(data), destFolder, TransferingCallback, false);
                }));
                _transferWaitHandler.WaitOne();
            }
            EndTransfer(transferEndCallback);
        }
        #endregion
    }
}
