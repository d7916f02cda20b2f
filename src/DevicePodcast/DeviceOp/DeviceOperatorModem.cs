/*
 * Loads, plays, deletes and copies podcasts on a connected device through the plugin's
 * DeviceHelper. A full load runs on a thread-pool thread and works through each available
 * connection in turn: it lists the podcast files, copies the device's XML and JPG files into a
 * local temp folder, then parses those local XML copies into ItemPodcast channels. While parsing,
 * it matches each episode's media file against the listed file entries to build its metadata.
 * Device calls are posted to the UI dispatcher, and the worker thread blocks on the shared
 * _waitHandle until a callback sets it, so only one device step is in flight at a time. Deletion
 * follows the same post-and-wait pattern. Device-to-device copying first stages files in a PC temp
 * folder and then transfers them to the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evvinor.Plugin.DevicePodcast.Model;
using Evvinor.Interface.Device;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using System.Threading;
using System.IO;
using Evvinor.Interface.MainUI;
using System.Windows;
using Evvinor.Interface.Multimedia.MediaPlay;
using System.Windows.Threading;

namespace Evvinor.Plugin.DevicePodcast.DeviceOp
{
    public class DeviceOperatorModem : DeviceOperatorBase
    {
        /// <summary>
        /// Manual-reset handle shared by loading, deleting and SaveToDevice. Each step resets it,
        /// posts a device call, then blocks until a callback or TransferPCTempEnd sets it. Because
        /// it stays signaled until the next Reset, every step resets it first; otherwise a signal
        /// left from the previous step would release the wait at once.
        /// </summary>
        EventWaitHandle _waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Collects the file entries listed across all connections during a load.
        /// ParsePodcastXMLFiles reads it and removes each entry once it has been matched to an
        /// episode, so no entry is matched twice.
        /// </summary>
        List<FileInfo_> _FileInfoList;
        /// <summary>
        /// Per-connection buffer that ListFileCallback fills. A new list is created for each
        /// connection, and it is added to _FileInfoList only after both device steps for that
        /// connection have finished.
        /// </summary>
        List<FileInfo_> _FileInfoListTmp;

        /// <summary>
        /// Running id counter passed by ref into the XML parser. It is reset to 1 at the start of
        /// every full load, so ids restart for each listing.
        /// </summary>
        private int LUID;
        /// <summary>
        /// Set by Delete_Aborted, cleared when a delete run starts, and checked before each item is
        /// processed.
        /// </summary>
        bool _deleteCanceled = false;

        public DeviceOperatorModem(DevicePodcastVM vm)
            : base(vm)
        {
            _FileInfoList = new List<FileInfo_>();
        }

        public override void ListAllPodcastFromDevice()
        {
            PodcastLog.Log("ListAllPodcastFromDevice()");
            // Returns right away, because the work is queued on the thread pool.
            LUID = 1;
            // Stale local XML is removed first, so the later parse only sees XML copied during
            // this run.
            DeleteLocalXmls();

            _FileInfoList.Clear();
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadLoadItems));
        }

        /// <summary>
        /// Deletes only *.xml files exactly two folder levels below the device's temp root (storage
        /// folder, then channel folder). Images and files at other depths are kept, and nothing
        /// happens if the root is missing.
        /// </summary>
        private void DeleteLocalXmls()
        {
            string szBaseLocalPath = PathStringHelper.AppendPath(LocalPodcastTempRoot, Plugin.DeviceHelper.DeviceName);
            DirectoryInfo diBaseLocalPath = new DirectoryInfo(szBaseLocalPath);

            if (diBaseLocalPath.Exists)
            {
                DirectoryInfo[] arStorageDir = diBaseLocalPath.GetDirectories();
                DirectoryInfo[] arChannelDir;
                FileInfo[] arTempFile;

                foreach (DirectoryInfo storageDir in arStorageDir)
                {
                    arChannelDir = storageDir.GetDirectories();
                    foreach (DirectoryInfo channelDir in arChannelDir)
                    {
                        arTempFile = channelDir.GetFiles("*.xml");
                        foreach (FileInfo file in arTempFile)
                        {
                            file.Delete();
                        }
                    }
                }
            }
        }
        private void ThreadLoadItems(object obj)
        {
            int index = 0;

            try
            {
                // The index returned here identifies the progress task for SetTaskProgress and
                // EndTask; Load_Aborted is registered as its abort handler.
                index = StartTask(string.Format(Evvinor.Locale.Resources.Res.MSG_LoadPodcastFromDevice, _vm.CheckedDeviceName), string.Format(Evvinor.Locale.Resources.Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName), Load_Aborted);

                // Polls once a second until DeviceHelper reports no current task, so the load does
                // not overlap another device operation. There is no upper bound on this wait.
                while (true)
                {
                    string szCurrentTask = Plugin.DeviceHelper.GetCurrentTask();
                    if (string.IsNullOrEmpty(szCurrentTask))
                        break;
                    System.Threading.Thread.Sleep(1000);
                }

                // Serializes the rebuild of Podcasts and the file lists against any other code
                // that locks this instance.
                lock (this)
                {
                    Podcasts.Clear();

                    List<IDeviceConnectionInfo> arConnection = GetAvaliableConnections();
                    bool bIsCompleteAll = true;

                    foreach (IDeviceConnectionInfo conn in arConnection)
                    {
                        _waitHandle.Reset();
                        _FileInfoListTmp = new List<FileInfo_>();
                        string deviceRootPath = this.GetDevRootPath(conn);
                        // The listing call runs on the UI dispatcher while this worker blocks on
                        // the handle, so this method must not run on the UI thread.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Plugin.DeviceHelper.ListAllFiles(
                                conn,
                                EContentsType.Podcast,
                                new ExecCallback(ListFileCallback));
                        }));
                        // 6,000,000 ms is 100 minutes. A timeout, or a cancel set by an Aborted
                        // callback, stops all remaining connections and marks the load incomplete.
                        bool isSignaled = _waitHandle.WaitOne(6000000);

                        if (!isSignaled || _vm.LoadCanceled)
                        {
                            bIsCompleteAll = false;
                            break;
                        }

                        // Cleared again so the upload wait below needs its own Finished or Aborted
                        // signal.
                        _waitHandle.Reset();

                        // The local target for this storage type is created if missing, so
                        // UploadFolder has a destination and the parse step can enumerate it.
                        string szTarget = GetLocalRootPath(Plugin.DeviceHelper.DeviceName, GetStorageType(conn));

                        DirectoryInfo diLocalRoot = new DirectoryInfo(szTarget);
                        if (!diLocalRoot.Exists)
                            diLocalRoot.Create();
                        // When listing returned no files, the upload is skipped; the connection
                        // then contributes only an empty local folder.
                        if (_FileInfoListTmp.Count > 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Copies only files with the xml and jpg extensions from the
                                // device root into the local target, so media files stay on the
                                // device.
                                Plugin.DeviceHelper.UploadFolder(
                                    conn,
                                    deviceRootPath,
                                    szTarget,
                                    "xml,jpg",
                                    new ExecCallback(CopyXMLFileCallback),
                                    false);
                            }));
                            isSignaled = _waitHandle.WaitOne(6000000);

                            if (!isSignaled || _vm.LoadCanceled)
                            {
                                bIsCompleteAll = false;
                                break;
                            }
                        }
                        // Reached only when both waits succeeded; a break leaves this connection's
                        // entries out of the shared list.
                        _FileInfoList.AddRange(_FileInfoListTmp);
                    }

                    // Parsing, completion and the list-end notification happen only if every
                    // connection finished; otherwise the run is treated as aborted.
                    if (bIsCompleteAll)
                    {
                        ParsePodcastXMLFiles(index);

                        // A cancel that happens during parsing turns the EndTask success flag to
                        // false and skips ListEnd.
                        EndTask(index, !_vm.LoadCanceled, string.Format(Evvinor.Locale.Resources.Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName), Load_Aborted);
                        if (!_vm.LoadCanceled)
                        {
                            _vm.ListEnd();
                        }
                        _vm.RefreshDataTableForThread();
                    }
                    else
                    {
                        Load_Aborted(index);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the load as canceled, so EndTask below is passed false as its
                // success flag.
                PodcastLog.Log(ex.StackTrace);
                _vm.LoadCanceled = true;

                EndTask(index, !_vm.LoadCanceled, string.Format(Evvinor.Locale.Resources.Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName), Load_Aborted);
            }
        }
        /// <summary>
        /// Each End status adds one listed file to the per-connection buffer. Finished releases the
        /// waiting loader. Aborted sets LoadCanceled before releasing it, so the loader sees the
        /// cancel once it wakes. Other statuses are ignored, and the result is always true.
        /// </summary>
        private bool ListFileCallback(CallbackInfo info)
        {
            if (info.Status == CallStatus.End)
            {
                _FileInfoListTmp.Add(info.FileInfo);
            }
            else if (info.Status == CallStatus.Finished)
            {
                _waitHandle.Set();
            }
            else if (info.Status == CallStatus.Aborted)
            {
                _vm.LoadCanceled = true;
                _waitHandle.Set();
            }
            return true;
        }
        /// <summary>
        /// Same signalling as ListFileCallback for the upload. CopyID3 and any status other than
        /// Finished or Aborted leave the handle untouched.
        /// </summary>
        private bool CopyXMLFileCallback(CallbackInfo info)
        {
            if (info.Status != CallStatus.CopyID3)
            {
                if (info.Status == CallStatus.Finished)
                {
                    _waitHandle.Set();
                }
                else if (info.Status == CallStatus.Aborted)
                {
                    _vm.LoadCanceled = true;
                    _waitHandle.Set();
                }
            }
            return true;
        }
        /// <summary>
        /// For each connection, reads every channel folder under that storage's local root, parses
        /// its XML into a channel, fixes the XML and image paths to point at the device, and
        /// attaches device metadata to each episode. The progress bar restarts at 0 for each
        /// connection.
        /// </summary>
        private void ParsePodcastXMLFiles(int nTaskIndex)
        {
            PodcastLog.Log("ParsePodcastXMLFiles(+)");
            List<IDeviceConnectionInfo> arConnection = GetAvaliableConnections();

            foreach (IDeviceConnectionInfo conn in arConnection)
            {
                if (_vm.LoadCanceled)
                    break;
                EStorageType memType = GetStorageType(conn);
                DirectoryInfo diStorageRoot = new DirectoryInfo(GetLocalRootPath(Plugin.DeviceHelper.DeviceName, memType));
                // These are the channel folders that UploadFolder copied from the device root.
                DirectoryInfo[] arLocalFolder = diStorageRoot.GetDirectories();

                string devRootPath = GetDevRootPath(conn);
                SetTaskProgress(nTaskIndex, 0);
                int completedFolderCount = 0;
                foreach (DirectoryInfo localFolder in arLocalFolder)
                {
                    if (_vm.LoadCanceled)
                        break;
                    // A folder named "null" in any letter case is skipped.
                    if (localFolder.Name.ToLower().Equals("null"))
                        continue;
                    FileInfo[] arFile = localFolder.GetFiles("*.xml");
                    if (arFile.Length == 0)
                        continue;
                    // Only the first XML that GetFiles returns is parsed; any others in the same
                    // folder are ignored.
                    FileInfo xmlFile = arFile[0];
                    ItemPodcast podcast = MakePodcastFromFile(memType, xmlFile, ref LUID);
                    if (podcast == null)
                    {
                        PodcastLog.Log("XML 형식이 잘못되었습니다.");
                        continue;
                    }
                    // An empty name falls back to the feed URL, so the channel still shows a
                    // label.
                    if (string.IsNullOrEmpty(podcast.PodcastName) && !string.IsNullOrEmpty(podcast.PodcastUrl))
                    {
                        podcast.PodcastName = podcast.PodcastUrl;
                    }
                    // XMLFilePath is the device-side path (device root, folder, file name), not
                    // the local copy; deletion later uses its parent as the device folder.
                    podcast.XMLFilePath = PathStringHelper.AppendPath(devRootPath, localFolder.Name, xmlFile.Name);
                    // An image reference without an http or https prefix is treated as relative to
                    // the XML's device folder, e.g. "cover.jpg" becomes the device root, folder
                    // and "cover.jpg" joined.
                    if (!podcast.ImageURL.Contains("http://") && !podcast.ImageURL.Contains("https://"))
                        podcast.ImageURL = PathStringHelper.AppendPath(PathStringHelper.GetParent(podcast.XMLFilePath), podcast.ImageURL);

                    foreach (ItemPodcast episode in podcast.Children)
                    {
                        if (_vm.LoadCanceled)
                            break;
                        string folderFullPath = PathStringHelper.GetParent(xmlFile.FullName);
                        string folderName = PathStringHelper.GetPathName(folderFullPath);
                        string mediaFilePath = PathStringHelper.AppendPath(devRootPath, folderName, episode.MediaFileName);

                        int extensionIndex = episode.MediaFileName.LastIndexOf('.');
                        // The extension is replaced by a wildcard so the device lookup matches any
                        // extension: "ep01.mp3" gives "ep01.*", "a.b.mp3" gives "a.b.*" because
                        // the last dot is used, and "ep01" gives "ep01.*".
                        string mediaFileName = (extensionIndex < 0 ? episode.MediaFileName : episode.MediaFileName.Substring(0, extensionIndex)) + ".*";
                        string mediaFilePathFromDevice
                            = this.Plugin.DeviceHelper.IsExistFileInDevice(conn, PathStringHelper.GetParent(mediaFilePath), mediaFileName, false, false);
                        // A null or blank result means no device file was found; that episode
                        // keeps its XML file name and gets no metadata.
                        if (mediaFilePathFromDevice != null && mediaFilePathFromDevice.Trim().Length > 0)
                        {
                            episode.MediaFileName = PathStringHelper.GetPathName(mediaFilePathFromDevice);
                            mediaFilePath = mediaFilePathFromDevice;

                            PodcastLog.Log("_episodeNeedMetadata = episode");
                            FileInfo_ removedFileinfo = null;

                            // Compares trimmed paths, ignoring case. If several entries match, the
                            // last one supplies the metadata and only that one is removed;
                            // removing after the loop avoids changing the list while it is
                            // enumerated.
                            foreach (FileInfo_ fileInfo in _FileInfoList)
                            {
                                if (string.Compare(mediaFilePathFromDevice.Trim(), fileInfo.Path.Trim(), true) == 0)
                                {
                                    removedFileinfo = fileInfo;
                                    episode.Metadata = CreateMetadata(episode.PodcastClass, fileInfo);
                                }
                            }
                            if (removedFileinfo != null)
                                _FileInfoList.Remove(removedFileinfo);
                        }
                    }
                    Podcasts.Add(podcast);
                    completedFolderCount++;
                    // Integer percentage over all local folders, e.g. 3 completed of 4 folders
                    // gives 75.
                    SetTaskProgress(nTaskIndex, (completedFolderCount * 100) / arLocalFolder.Length);
                }
            }
            PodcastLog.Log("ParsePodcastXMLFiles(-)");
        }

        /// <summary>
        /// Audio class yields AudioMetadata, which includes the year of the file's modified time;
        /// any other class yields VideoMetadata without a year. Both take the size, the full path
        /// and the last path segment as the file name. podcastClass must not be null, because
        /// Equals is called on it.
        /// </summary>
        private MetadataBase CreateMetadata(string podcastClass, FileInfo_ fileInfo)
        {
            if (podcastClass.Equals(Evvinor.Plugin.DevicePodcast.Model.PodcastClass.Audio))
            {
                AudioMetadata metadata = new AudioMetadata();
                metadata.Year = fileInfo.ModifiedTime.Year;
                metadata.FileSize = fileInfo.Size;
                metadata.FilePath = fileInfo.Path;
                metadata.FileName = PathStringHelper.GetPathName(metadata.FilePath);

                return metadata;
            }
            else
            {
                VideoMetadata metadata = new VideoMetadata();
                metadata.FileSize = fileInfo.Size;
                metadata.FilePath = fileInfo.Path;
                metadata.FileName = PathStringHelper.GetPathName(metadata.FilePath);

                return metadata;
            }
        }
        /// <summary>
        /// Reads the file line by line and rejoins it with "\r\n", so line endings become CRLF and
        /// a trailing CRLF is added. A null parse result is passed back as null; otherwise the
        /// storage type is stamped on the channel. LUID is advanced by the parser.
        /// </summary>
        private ItemPodcast MakePodcastFromFile(EStorageType eMemType, FileInfo file, ref int LUID)
        {
            ItemPodcast ret = null;

            StringBuilder sb = new StringBuilder();
            string line = null;

            using (StreamReader reader = file.OpenText())
            {
                while ((line = reader.ReadLine()) != null)
                {
                    sb.Append(line);
                    sb.Append("\r\n");
                }
            }

            ret = PodcastXMLParseHelper.ParseItemPodcast(sb.ToString(), ref LUID);
            if (ret == null)
                return null;
            ret.StorageType = eMemType;

            return ret;
        }
        /// <summary>
        /// Only the first episode decides the path taken, so the list must not be empty. A local
        /// copy means the whole list is played directly. Otherwise the connection, the drive
        /// readiness and the device file are checked in that order. Any failure offers a refresh
        /// popup: accepting it re-initializes the view model and reloads the grid, while declining
        /// flags the episode with LinkError. When every check passes, the media is prepared into
        /// the local media folder and then played.
        /// </summary>
        public override void PlayEpisodes(List<ItemPodcast> episodes)
        {
            ItemPodcast episode = episodes[0];
            string localMediaFilePath = episode.GetLocalMediaPath(this.Plugin.DeviceHelper.DeviceName);
            if (!File.Exists(localMediaFilePath))
            {
                EStorageType eMemType = episode.StorageType;
                IDeviceConnectionInfo conn = GetDevConnectionInfo(eMemType);
                if (conn == null || !Plugin.DeviceHelper.IsDriveReady(conn))
                {
                    if (_vm.PopupRefreshDeviceInfo())
                    {
                        _vm.Init();
                        this._vm.LoadGridViewCommand_Execute(null);
                    }
                    else
                        episode.LinkError = true;

                    episode = null;

                    return;
                }

                // Uses the path and name stored in the episode's Metadata, so the episode needs
                // metadata attached during parsing.
                string deviceMediaFolder = PathStringHelper.GetParent(episode.Metadata.FilePath);
                string deviceMediaFilePath = this.Plugin.DeviceHelper.IsExistFileInDevice(conn, deviceMediaFolder, episode.Metadata.FileName, false, false);
                if (string.IsNullOrEmpty(deviceMediaFilePath))
                {
                    if (_vm.PopupRefreshDeviceInfo())
                    {
                        _vm.Init();
                        this._vm.LoadGridViewCommand_Execute(null);
                    }
                    else
                        episode.LinkError = true;

                    episode = null;
                    _vm.RefreshDataTableForThread();
                    return;
                }

                PrepareAndPlay(episode, PathStringHelper.GetParent(localMediaFilePath));
            }
            else
            {
                PlayFiles(episodes);
            }
        }

        /// <summary>
        /// Plays only the first episode in the list, and does nothing for an empty list or an empty
        /// local path. The message reads "episode | channel", e.g. "Ep 1 | My Show". PlayState and
        /// PlayingEpisode are set before Play starts.
        /// </summary>
        protected override void PlayFiles(List<ItemPodcast> listEpisodes)
        {
            if (listEpisodes.Count == 0)
                return;
            ItemPodcast currentPodcast = listEpisodes[0];

            string localMediaFilePath = currentPodcast.GetLocalMediaPath(this.Plugin.DeviceHelper.DeviceName);
            if (localMediaFilePath.Equals(string.Empty))
                return;

            Plugin.Player.Source = localMediaFilePath;
            Plugin.Player.DisplayMessageMain = currentPodcast.PodcastName + " | " + currentPodcast.Parent.PodcastName;

            currentPodcast.PlayState = PlayStatus.Play;
            _vm.PlayingEpisode = currentPodcast;

            Plugin.Player.Play();
            _vm.RefreshDataTableForThread();
        }

        /// <summary>
        /// This operator offers no playlist provider, which matches IsSupportPlaylist returning
        /// false.
        /// </summary>
        public override DevicePodcastPlayList GetPlaylistProvider()
        {
            return null;
        }

        public override bool IsSupportPlaylist()
        {
            return false;
        }

        #region Delete Overrides
        public override void DeletePodcastItems(List<ItemPodcast> deleteItems)
        {
            // Returns at once; the list is handed to the worker as its state object.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadDeleteItems), deleteItems);
        }
        /// <summary>
        /// Processes the items in order until canceled. A channel (Episode false) is removed from
        /// Podcasts; its local folder is deleted, with a fallback to deleting just the XML on
        /// IOException, and the device folder holding its XML is deleted. An episode is removed
        /// from its parent, its entry is removed from the local XML, and that XML is pushed back to
        /// the device; then its local and device media are deleted. Each device step waits at most
        /// 10 s.
        /// </summary>
        public void ThreadDeleteItems(object obj)
        {
            _deleteCanceled = false;
            int index = StartTask(Evvinor.Locale.Resources.Res.MSG_PodcastDele2, Evvinor.Locale.Resources.Res.MSG_PodcastDeleteComplete, Delete_Aborted);

            // The flag is saved, turned off for the loop and restored afterwards, even when the
            // loop stops on cancel.
            bool prevNeedLoadData = _vm.IsNeedLoadDataInFileEvent;
            _vm.IsNeedLoadDataInFileEvent = false;

            List<ItemPodcast> deleteItems = obj as List<ItemPodcast>;

            int completedCount = 0;

            foreach (ItemPodcast podcast in deleteItems)
            {
                if (_deleteCanceled)
                    break;
                if (!podcast.Episode)
                {
                    // Podcast 삭제
                    Podcasts.Remove(podcast);

                    string localXMLFilePath = podcast.GetLocalXMLPath(Plugin.DeviceHelper.DeviceName);
                    string deviceXmlPathParent = PathStringHelper.GetParent(podcast.XMLFilePath);
                    DirectoryInfo diContainer = new DirectoryInfo(PathStringHelper.GetParent(localXMLFilePath));

                    if (diContainer.Exists)
                    {
                        try
                        {
                            diContainer.Delete(true);
                        }
                        catch (IOException ex)
                        {
                            PodcastLog.Log(ex.StackTrace);
                            File.Delete(localXMLFilePath);
                        }
                    }
                    _waitHandle.Reset();
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Plugin.DeviceHelper.Delete(GetDevConnectionInfo(podcast.StorageType), deviceXmlPathParent, null, new ExecCallback(DeletePodcastProgress));
                    }));
                    // Waits 10,000 ms at most; the result is not checked, so a slow delete simply
                    // moves on to the next step.
                    _waitHandle.WaitOne(10000);
                }
                else
                {
                    ItemPodcast parent = podcast.Parent;
                    parent.Children.Remove(podcast);

                    _waitHandle.Reset();

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        string localXmlPath = podcast.GetLocalXMLPath(Plugin.DeviceHelper.DeviceName);
                        string deviceXmlPathParent = PathStringHelper.GetParent(podcast.XMLFilePath);

                        PodcastXMLParseHelper.DeleteEpisodeXML(localXmlPath, podcast);

                        // The XML edit and the upload both run on the dispatcher;
                        // DeletePodcastProgress sets the handle on Finished.
                        Plugin.DeviceHelper.TransferToDevice(GetDevConnectionInfo(podcast.StorageType), new string[] { localXmlPath }, deviceXmlPathParent, new ExecCallback(DeletePodcastProgress), false);
                    }));

                    _waitHandle.WaitOne(10000);

                    string localMediaFilePath = podcast.GetLocalMediaPath(Plugin.DeviceHelper.DeviceName);
                    // An empty local media path skips both the local and the device media
                    // deletion.
                    if (!localMediaFilePath.Equals(string.Empty))
                    {
                        _waitHandle.Reset();

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            FileInfo fiMediaPath = new FileInfo(localMediaFilePath);

                            if (fiMediaPath.Exists)
                            {
                                fiMediaPath.Delete();
                            }
                            PodcastLog.Log("Try Delete: {0}", podcast.Metadata.FilePath);
                            Plugin.DeviceHelper.Delete(GetDevConnectionInfo(podcast.StorageType), podcast.Metadata.FilePath, null, new ExecCallback(DeletePodcastProgress));
                        }));
                        _waitHandle.WaitOne(10000);
                    }
                }


                completedCount++;
                // Integer percentage of items handled, e.g. 2 of 5 gives 40.
                SetTaskProgress(index, (completedCount * 100) / deleteItems.Count);
            }

            _vm.IsNeedLoadDataInFileEvent = prevNeedLoadData;

            // Reported as successful only when no cancel arrived.
            EndTask(index, !_deleteCanceled, Evvinor.Locale.Resources.Res.MSG_PodcastDeleteComplete, Delete_Aborted);
            _vm.RefreshDataTableForThread();
        }

        /// <summary>
        /// Abort handler for the delete task. Setting _deleteCanceled stops the loop before the
        /// next item; the item in progress still finishes. It then unsubscribes itself, retitles,
        /// deregisters and aborts the task, and clears the loading indicators.
        /// </summary>
        protected void Delete_Aborted(ITaskProvider obj)
        {
            ReleaseTaskProvider(obj);

            _deleteCanceled = true;
            obj.Aborted -= Delete_Aborted;
            obj.Title = Evvinor.Locale.Resources.Res.MSG_PodcastDelete1;

            Plugin.PluginHost.ProgressManager.DeRegisterTask(obj);
            obj.Abort();

            Plugin.IsLoading = false;
            _vm.IsUsedSideBarLoading = false;
            _vm.ShowLoadingAnimation = false;
        }
        /// <summary>
        /// Logs each deleted path. Only Finished sets the handle, so any other status leaves the
        /// worker to wait out its 10 s limit.
        /// </summary>
        private bool DeletePodcastProgress(CallbackInfo info)
        {
            if (info.Status == CallStatus.Deleted)
            {
                PodcastLog.Log("Deleted:{0}", info.FileInfo.Path);
            }
            else if (info.Status == CallStatus.Finished)
            {
                PodcastLog.Log("Deleted End");
                _waitHandle.Set();
            }

            return true;
        }
        #endregion

        #region Device to Device 관련
        /// <summary>
        /// Runs on a dedicated thread. For each PodcastData, it copies the channel XML, the channel
        /// image and all media into a subfolder of the target root named after the XML's parent
        /// folder. It waits on _transferWaitHandler after each item, with no timeout. Once every
        /// item is done, the callback receives the _transfered list on the dispatcher, and the list
        /// is then cleared.
        /// </summary>
        private void SaveToPC(PodcastDataCollection collection, IDeviceInfo devInfoSouce, string szTargetRoot, TransferEndCallback transferEndCallback)
        {
            new Thread(new ParameterizedThreadStart(delegate(object e)
                        {
                            IDeviceHelper helper = Plugin.PluginHost.DeviceCenter.GetDeviceHelper(devInfoSouce);

                            foreach (PodcastData podcastData in collection)
                            {
                                IDeviceConnectionInfo conInfo = GetDeviceConnectionInfo(podcastData, helper);
                                List<string> listSource = new List<string>();
                                string szChannelXml = podcastData.ChannelXMLPath;
                                string szChannelImagePath = podcastData.ChannelImagePath;

                                // E.g. an XML in folder "MyShow" on the device is copied into
                                // "MyShow" under the target root.
                                string szLastFolder = PathStringHelper.GetPathName(PathStringHelper.GetParent(szChannelXml));
                                string localPath = PathStringHelper.AppendPath(szTargetRoot, szLastFolder);

                                DirectoryInfo di = new DirectoryInfo(localPath);
                                if (!di.Exists)
                                    di.Create();

                                listSource.Add(szChannelXml);
                                listSource.Add(szChannelImagePath);
                                listSource.AddRange(podcastData.PostMediaPaths);

                                _transferWaitHandler.Reset();

                                Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                                {
                                    Plugin.DeviceHelper.TransferToPC(conInfo, listSource.ToArray(), 0, localPath, TransferingCallback, true);
                                }));

                                _transferWaitHandler.WaitOne();
                            }

                            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                            {
                                if (transferEndCallback != null)
                                    transferEndCallback(_transfered);

                                _transfered.Clear();
                            }));
                        })).Start();
        }

        /// <summary>
        /// Works in two phases. SaveToPC stages the files in a fixed temp folder, and this method
        /// blocks up to 360,000 ms (6 minutes) for TransferPCTempEnd. On timeout it logs and
        /// returns without copying anything to the destination.
        /// </summary>
        public override void SaveToDevice(PodcastDataCollection collection, IDeviceInfo devInfoSouce, IDeviceConnectionInfo connInfoDestination, 
            TransferEndCallback transferEndCallback)
        {
            string targetRootPCTemp = "C:\\Temp\\MTPPodcastTemp";
            TransferEndCallback endCallback = new TransferEndCallback(TransferPCTempEnd);

            // Reset before staging begins, so only TransferPCTempEnd, wired as the staging end
            // callback, can release the wait.
            _waitHandle.Reset();
            SaveToPC(collection, devInfoSouce, targetRootPCTemp, endCallback);

            bool onTime = _waitHandle.WaitOne(360000);
            
            if (!onTime)
            {
                PodcastLog.Log("타임아웃");

                return;
            }
            
            SaveToDeviceFromPCTemp(targetRootPCTemp, connInfoDestination, transferEndCallback);
        }

        /// <summary>
        /// The file list is ignored; the call only releases the wait in SaveToDevice.
        /// </summary>
        public void TransferPCTempEnd(List<string> fileList)
        {
            _waitHandle.Set();
        }

        /// <summary>
        /// Rebuilds a PodcastDataCollection from the staged folder, one PodcastData per subfolder,
        /// marks it as coming from the PC, and hands it to TransferToDevice. A missing root means
        /// nothing is sent.
        /// </summary>
        private void SaveToDeviceFromPCTemp(string targetRoot, IDeviceConnectionInfo connInfoDestination, TransferEndCallback transferEndCallback)
        {
            DirectoryInfo tempRootDir = new DirectoryInfo(targetRoot);
            if (!tempRootDir.Exists)
            {
                return;
            }

            DirectoryInfo[] childDirs = tempRootDir.GetDirectories();
            PodcastDataCollection targetPodcastCollection = new PodcastDataCollection();
            targetPodcastCollection.DropSource = Evvinor.Interface.Util.DragFromType.FromPC;
            foreach (DirectoryInfo childDir in childDirs)
            {
                List<string> medias = new List<string>();
                PodcastData podcastData = new PodcastData();
                FileInfo[] files = childDir.GetFiles();
                foreach (FileInfo file in files)
                {
                    // Extension includes the dot and is lowercased, so ".XML" counts as the
                    // channel XML and ".jpg" as the image, while ".jpeg" and every other file go
                    // to media. If a folder holds several XML or JPG files, the last one
                    // enumerated wins.
                    if (file.Extension.ToLower().EndsWith("xml"))
                    {
                        podcastData.ChannelXMLPath = file.FullName;
                    }
                    else if (file.Extension.ToLower().EndsWith("jpg"))
                    {
                        podcastData.ChannelImagePath = file.FullName;
                    }
                    else
                    {
                        medias.Add(file.FullName);
                    }

                }
                podcastData.PostMediaPaths = medias.ToArray();

                targetPodcastCollection.Add(podcastData);
            }
            TransferToDevice(targetPodcastCollection, connInfoDestination, transferEndCallback);
        }
        #endregion
    }
}
