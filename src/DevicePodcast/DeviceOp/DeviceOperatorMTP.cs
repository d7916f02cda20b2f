/*
 * Lists, plays, deletes and copies podcast channels on an MTP device by copying each storage's
 * channel XML and jpg files into a local temp tree, parsing them into ItemPodcast channels with
 * episode children, and reading each episode's metadata from the device. Device work is started on
 * the WPF dispatcher through BeginInvoke while a worker thread blocks on a manual-reset
 * EventWaitHandle that the device callbacks set. _waitHandle serves the XML copy, deletes and the
 * save-to-PC step, and _waitMetadataHandle serves metadata reads. Each load first snapshots
 * Podcasts into OldPodcasts so metadata the device reports with zero duration can be reused.
 * Device-to-device saves go through a local folder: SaveToPC fills it, then SaveToDeviceFromPCTemp
 * rebuilds a collection from it and passes that to TransferToDevice.
 */
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia.MediaPlay;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.Plugin.DevicePodcast.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Evvinor.Plugin.DevicePodcast.DeviceOp
{
    public class DeviceOperatorMTP : DeviceOperatorBase
    {
        /// <summary>
        /// Snapshot of Podcasts taken at the start of each load; GetMetadataFromOldPodcasts
        /// searches it when a device metadata read returns Duration 0.
        /// </summary>
        private List<ItemPodcast> OldPodcasts { get; set; }
        /// <summary>
        /// Manual reset, so it stays signalled until Reset; every user calls Reset before starting
        /// a device step and waiting. It is set by CopyXMLFileCallback, DeletePodcastProgress and
        /// TransferPCTempEnd.
        /// </summary>
        private EventWaitHandle _waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Set by MetadataCallback on Running or Aborted; ParsePodcastXMLFiles resets it before
        /// each episode.
        /// </summary>
        private EventWaitHandle _waitMetadataHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Passed by ref into PodcastXMLParseHelper.ParseItemPodcast and set back to 1 at the start
        /// of every listing.
        /// </summary>
        private int LUID;
        /// <summary>
        /// Episode whose device metadata read is in flight; the loader waits for the read before it
        /// assigns the next one, so only one episode is pending at a time, and MetadataCallback
        /// clears it after filling it.
        /// </summary>
        private ItemPodcast _episodeNeedMetadata;
        /// <summary>
        /// Set by Delete_Aborted and checked only between items in ThreadDeleteItems.
        /// </summary>
        private bool _deleteCanceled;

        public DeviceOperatorMTP(DevicePodcastVM vm) : base(vm)
        {
            OldPodcasts = new List<ItemPodcast>();
        }

        /// <summary>
        /// Returns at once; the device copy and parse run in ThreadLoadItems on a thread-pool
        /// thread.
        /// </summary>
        public override void ListAllPodcastFromDevice()
        {
            PodcastLog.Log("ListAllPodcastFromDevice()");

            LUID = 1;

            // Stale XML has to go before the new copy, or a channel removed from the device would
            // still be parsed from its old local file; folders left without XML are skipped later
            // by the empty-file check.
            DeleteLocalXmls();

            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadLoadItems));
        }

        /// <summary>
        /// Walks exactly two levels under the device's temp root (storage folders, then channel
        /// folders) and deletes only *.xml at the channel level; jpg files and the folders
        /// themselves remain.
        /// </summary>
        private void DeleteLocalXmls()
        {
            string localXmlsRoot = PathStringHelper.AppendPath(LocalPodcastTempRoot, Plugin.DeviceHelper.DeviceName);
            DirectoryInfo rootInfo = new DirectoryInfo(localXmlsRoot);
            if(rootInfo.Exists)
            {
                DirectoryInfo[] storageDirs = rootInfo.GetDirectories();
                foreach (var storageDir in storageDirs)
                {
                    var dirs = storageDir.GetDirectories();
                    foreach (var dir in dirs)
                    {
                        FileInfo[] xmls = dir.GetFiles(@"*.xml");
                        foreach (var file in xmls)
                        {
                            file.Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first episode is checked. A cached local media file plays right away through
        /// PlayFiles; otherwise the device connection and the file on the device are checked before
        /// PrepareAndPlay is given the local folder.
        /// </summary>
        public override void PlayEpisodes(List<ItemPodcast> episodes)
        {
            ItemPodcast item = episodes[0];
            string szLocalFileName = item.GetLocalMediaPath(Plugin.DeviceHelper.DeviceName);
            if (!File.Exists(szLocalFileName))
            {
                EStorageType storageType = item.StorageType;
                IDeviceConnectionInfo info = GetDevConnectionInfo(storageType);
                // A missing connection or a drive that is not ready asks the user to refresh: on
                // yes the view model is reinitialised and the grid reloaded, on no the episode is
                // flagged with LinkError.
                if (info == null || !Plugin.DeviceHelper.IsDriveReady(info))
                {
                    if (_vm.PopupRefreshDeviceInfo())
                    {
                        _vm.Init();
                        _vm.LoadGridViewCommand_Execute(null);
                    }
                    else
                    {
                        item.LinkError = true;
                    }
                    item = null;
                    return;
                }

                // Looks for the media file in the device folder taken from the parent of
                // Metadata.FilePath; an empty or null result is treated as not found.
                string filePath = Plugin.DeviceHelper.IsExistFileInDevice(info, PathStringHelper.GetParent(item.Metadata.FilePath), item.Metadata.FileName, false, false);
                if(string.IsNullOrEmpty(filePath))
                {
                    if (_vm.PopupRefreshDeviceInfo())
                    {
                        _vm.Init();
                        _vm.LoadGridViewCommand_Execute(null);
                    }
                    else
                    {
                        item.LinkError = true;
                    }
                    item = null;
                    // This branch, unlike the one for an unready drive, also refreshes the data
                    // table before returning.
                    _vm.RefreshDataTableForThread();
                    return;
                }
                else
                {
                    PrepareAndPlay(item, PathStringHelper.GetParent(szLocalFileName));
                }
                
            }
            else
            {
                PlayFiles(episodes);
            }

          
        }

        /// <summary>
        /// The list is passed as the thread-pool state object and cast back in ThreadDeleteItems.
        /// </summary>
        public override void DeletePodcastItems(List<ItemPodcast> deleteItems)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadDeleteItems), deleteItems);
        }

        private void ThreadLoadItems(object obj)
        {
            int nTaskId = 0;
            try
            {
                nTaskId = StartTask(string.Format(Res.MSG_LoadPodcastFromDevice, _vm.CheckedDeviceName), string.Format(Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName), new Action<ITaskProvider>(Load_Aborted));

                // Polls once a second until the device helper reports no current task, so the
                // copies below never start while another device task is still running.
                while (true)
                {
                    string preTaskName = Plugin.DeviceHelper.GetCurrentTask();
                    if (string.IsNullOrEmpty(preTaskName))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
                List<IDeviceConnectionInfo> storges;
                // The operator lock is held for the whole reload, including every wait on the
                // device callbacks.
                lock (this)
                {
                    // Old items are copied out before Podcasts is cleared so that CreateMetadata
                    // can still find their metadata during this load.
                    OldPodcasts.Clear();
                    foreach (var podcast in Podcasts)
                    {
                        OldPodcasts.Add(podcast);
                    }

                    Podcasts.Clear();

                    storges = GetAvaliableConnections();
                    bool bOK = true;
                    foreach (var conn in storges)
                    {
                        // Reset for each storage; without it a Set left over from the previous
                        // storage would let WaitOne return before this copy ends.
                        _waitHandle.Reset();

                        string szTarget = GetLocalRootPath(Plugin.DeviceHelper.DeviceName, GetStorageType(conn));
                        DirectoryInfo localStorageFolder = new DirectoryInfo(szTarget);
                        if (!localStorageFolder.Exists) localStorageFolder.Create();

                        string devRootPath = GetDevRootPath(conn);
                        // The copy is started on the UI dispatcher from the device root into the
                        // local storage folder, filtered to xml and jpg; CopyXMLFileCallback
                        // reports its end through _waitHandle.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Plugin.DeviceHelper.UploadFolder(conn, 
                                devRootPath, 
                                szTarget, 
                                @"xml,jpg", 
                                new ExecCallback(CopyXMLFileCallback), 
                                false);
                        }));
                        
                        // A timeout or a cancel on any storage stops the loop; nothing is parsed
                        // and Load_Aborted runs instead.
                        bool bSignalled = _waitHandle.WaitOne(Default_Timeout);
                        if (!bSignalled || _vm.LoadCanceled)
                        {
                            bOK = false;
                            break;
                        }
                    }

                    if (bOK)
                    {
                        ParsePodcastXMLFiles(nTaskId);

                        EndTask(nTaskId, !_vm.LoadCanceled, string.Format(Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName), new Action<ITaskProvider>(Load_Aborted));
                        if(!_vm.LoadCanceled)
                        {
                            _vm.ListEnd();
                        }

                        _vm.RefreshDataTableForThread();
                    }
                    else
                        Load_Aborted(nTaskId);
                }
            }
            catch (Exception ex)
            {
                // LoadCanceled is set first, so EndTask below always receives false as its success
                // flag.
                PodcastLog.Log(ex.StackTrace);

                _vm.LoadCanceled = true;

                EndTask(nTaskId, !_vm.LoadCanceled, string.Format(Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName), new Action<ITaskProvider>(Load_Aborted));
            }
        }

        /// <summary>
        /// Prepare and any status other than End or Aborted are ignored. Aborted sets LoadCanceled
        /// before releasing the wait, so the loader sees the cancel when WaitOne returns. It always
        /// returns true.
        /// </summary>
        private bool CopyXMLFileCallback(CallbackInfo info)
        {
            if (info.Status != CallStatus.Prepare)
            {
                if (info.Status == CallStatus.End)
                    _waitHandle.Set();
                else if (info.Status == CallStatus.Aborted)
                {
                    _vm.LoadCanceled = true;

                    _waitHandle.Set();
                }
            }
            return true;
        }

        /// <summary>
        /// For each storage, each subfolder of the local copy is one channel: its first XML is
        /// parsed, each episode's media file is looked up on the device under any extension, and
        /// its metadata is read one episode at a time while this thread waits.
        /// </summary>
        private void ParsePodcastXMLFiles(int nTaskIndex)
        {
            PodcastLog.Log("ParsePodcastXMLFiles(+)");

            List<IDeviceConnectionInfo> storages = GetAvaliableConnections();

            foreach (IDeviceConnectionInfo conn in storages)
            {
                if(_vm.LoadCanceled)
                {
                    break;
                }

                EStorageType eMemType = GetStorageType(conn);
                string localRootPath = GetLocalRootPath(Plugin.DeviceHelper.DeviceName, eMemType);
                DirectoryInfo storageFolder = new DirectoryInfo(localRootPath);
                DirectoryInfo[] channelFolders = storageFolder.GetDirectories();
                string devRootPath = GetDevRootPath(conn);

                // Progress starts again from 0 for each storage and rises by channel folder count
                // with integer division, for example 3 folders give 33, 66 and 100.
                SetTaskProgress(nTaskIndex, 0);

                int i = 0;
                foreach (var dir in channelFolders)
                {
                    if (_vm.LoadCanceled)
                    {
                        break;
                    }
                    // A folder named null, in any letter case, is skipped.
                    if (dir.Name.ToLower().Equals("null")) continue;


                    FileInfo[] xmlFiles = dir.GetFiles("*.xml");

                    if (xmlFiles.Length == 0) continue;

                    // Only the first XML returned by GetFiles is parsed; any others in the folder
                    // are ignored.
                    FileInfo xmlFile = xmlFiles[0];

                    ItemPodcast itemPodcast = MakePodcastFromFile(eMemType, xmlFile, ref LUID);
                    if (itemPodcast == null)
                    {
                        PodcastLog.Log("XML 형식이 잘못되었습니다.");
                        continue;
                    }
                    // A channel without a name shows its URL as its name.
                    if (string.IsNullOrEmpty(itemPodcast.PodcastName) && !string.IsNullOrEmpty(itemPodcast.PodcastUrl))
                    {
                        itemPodcast.PodcastName = itemPodcast.PodcastUrl;
                    }
                    // Device-side path of the channel XML (device root, channel folder, file
                    // name), which the delete code later uses to find the channel folder on the
                    // device.
                    itemPodcast.XMLFilePath = PathStringHelper.AppendPath(devRootPath, dir.Name, xmlFile.Name);

                    if (!itemPodcast.ImageURL.Contains(@"http://") && !itemPodcast.ImageURL.Contains(@"https://"))
                    {
                        itemPodcast.ImageURL =
                            PathStringHelper.AppendPath(PathStringHelper.GetParent(itemPodcast.XMLFilePath), itemPodcast.ImageURL);
                    }

                    foreach (var episode in itemPodcast.Children)
                    {
                        _waitMetadataHandle.Reset();
                        if(_vm.LoadCanceled)
                        {
                            break;
                        }
                        if (!string.IsNullOrEmpty(episode.MediaFileName))
                        {
                            // The parent folder of the XML file is this channel folder, so this is
                            // the same name as dir.Name.
                            string folderName = PathStringHelper.GetPathName(PathStringHelper.GetParent(xmlFile.FullName));
                            string szMediaFile = PathStringHelper.AppendPath(devRootPath, folderName, episode.MediaFileName);
                            // The extension is replaced with a wildcard so the device lookup
                            // matches the file whatever its real extension, for example ep01.mp3
                            // becomes ep01.*. A name with no dot makes Substring throw, which ends
                            // the load through the catch in ThreadLoadItems.
                            string fileNameNoExt = episode.MediaFileName.Substring(0, episode.MediaFileName.LastIndexOf('.')) + ".*";
                            string findFilePath = Plugin.DeviceHelper.IsExistFileInDevice(conn, PathStringHelper.GetParent(szMediaFile), fileNameNoExt, false, false);
                            if(findFilePath != null && findFilePath.Trim().Length != 0)
                            {
                                // The name found on the device replaces the name from the XML, so
                                // later paths use the file's real extension.
                                episode.MediaFileName = PathStringHelper.GetPathName(findFilePath);
                                szMediaFile = findFilePath;
                                // Assigned before the dispatch because MetadataCallback fills
                                // whichever episode this field holds when the read answers.
                                _episodeNeedMetadata = episode;
                                PodcastLog.Log("_episodeNeedMetadata = episode");
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Plugin.DeviceHelper.GetMetaDataForMTP(conn, szMediaFile, new ExecCallback(MetadataCallback));
                                }));
                                

                                // Waits up to 60 seconds; a timeout marks the whole load as
                                // canceled, which also stops the channel and storage loops at
                                // their next LoadCanceled check.
                                bool bSignalled = _waitMetadataHandle.WaitOne(60000);
                                PodcastLog.Log("bSignalled = {0}", bSignalled);
                                if (!bSignalled)
                                {
                                    _vm.LoadCanceled = true;
                                    break;
                                }
                            }
                        }
                    }

                    // The channel is added even when its episode loop stopped early, so some of
                    // its episodes may keep the metadata from the XML.
                    Podcasts.Add(itemPodcast);

                    i++;

                    SetTaskProgress(nTaskIndex, (i * 100) / channelFolders.Length);
                }
            }

            PodcastLog.Log("ParsePodcastXMLFiles(-)");
        }

        /// <summary>
        /// The metadata arrives with the Running status, so that is when the episode is filled and
        /// the loader released; End is ignored, and Aborted cancels the load and releases the wait.
        /// It always returns true.
        /// </summary>
        private bool MetadataCallback(CallbackInfo info)
        {
            if (info.Status == CallStatus.Running)
            {
                Evvinor.Interface.Device.IMetaDataInfo_ metaInfo = info.MetaDataInfo;
                _episodeNeedMetadata.Metadata = CreateMetadata(_episodeNeedMetadata.PodcastClass, ref metaInfo);

                _episodeNeedMetadata = null;
                PodcastLog.Log("_episodeNeedMetadata = null");
                _waitMetadataHandle.Set();

                PodcastLog.Log("_waitMetadataHandle.Set() CallbackStatus - {0}", info.Status);
            }
            else if (info.Status != CallStatus.End)
            {
                if(info.Status == CallStatus.Aborted)
                {
                    _vm.LoadCanceled = true;
                    _waitMetadataHandle.Set();
                    PodcastLog.Log("_waitMetadataHandle.Set() CallbackStatus - {0}", info.Status);
                }
            }

            return true;
        }

        /// <summary>
        /// When the device reports Duration 0 and a previous listing exists, metadata recorded
        /// earlier for the same path is reused. Paths are normalised to exactly one leading
        /// backslash, so Podcasts\a.mp3 and \\Podcasts\a.mp3 both become \Podcasts\a.mp3 before the
        /// lookup.
        /// </summary>
        private MetadataBase CreateMetadata(string podcastClass, ref Evvinor.Interface.Device.IMetaDataInfo_ metaInfo)
        {
            if (metaInfo.Duration == 0 && OldPodcasts != null && OldPodcasts.Count > 0)
            {
                string filePathInList = @"\" + metaInfo.SourcePath.TrimStart(new char[] { '\\' });
                MetadataBase metadata = GetMetadataFromOldPodcasts(filePathInList);
                if (metadata != null)
                {
                    return metadata;
                }
            }

            // The Audio class gets AudioMetadata; every other class gets VideoMetadata.
            if (podcastClass.Equals(PodcastClass.Audio))
            {
                var audioMetadata = new AudioMetadata();

                audioMetadata.AlbumArtist = metaInfo.AlbumArtist;
                audioMetadata.Title = metaInfo.AlbumTitle;
                audioMetadata.TrackName = metaInfo.TrackTitle;
                audioMetadata.Genre = metaInfo.AlbumGenre;
                audioMetadata.Composer = metaInfo.Composer;
                int nYear = 0;
                // TryParse leaves nYear at 0 when Year is missing or not a number.
                int.TryParse(metaInfo.Year, out nYear);
                audioMetadata.Year = nYear;
                audioMetadata.Codec = metaInfo.AudioCodec;
                audioMetadata.FileSize = metaInfo.FileSize;
                audioMetadata.TrackNo = metaInfo.TrackNumber;
                audioMetadata.Duration = metaInfo.Duration;
                audioMetadata.FilePath = @"\" + metaInfo.SourcePath.TrimStart(new char[] { '\\' });
                audioMetadata.FileName = PathStringHelper.GetPathName(audioMetadata.FilePath);
                audioMetadata.BitRate = metaInfo.Bitrate;
                audioMetadata.SamplingRate = metaInfo.Samplingrate;
                return audioMetadata;
            }
            else
            {
                VideoMetadata videoMetadata = new VideoMetadata();

                videoMetadata.Title = metaInfo.AlbumTitle;
                videoMetadata.Description = metaInfo.Description;
                videoMetadata.AudioCodec = metaInfo.AudioCodec;
                videoMetadata.Codec = metaInfo.VideoCodec;
                videoMetadata.FileSize = metaInfo.FileSize;
                videoMetadata.Duration = metaInfo.Duration;
                videoMetadata.FilePath = @"\" + metaInfo.SourcePath.TrimStart(new char[] { '\\' });
                videoMetadata.FileName = PathStringHelper.GetPathName(videoMetadata.FilePath);

                return videoMetadata;
            }
        }

        /// <summary>
        /// Linear search over every episode of every old channel, comparing paths with a
        /// case-sensitive Equals; the first match wins and null means none.
        /// </summary>
        private MetadataBase GetMetadataFromOldPodcasts(string filePath)
        {
            foreach (var ch in OldPodcasts)
            {
                foreach (var ep in ch.Children)
                {
                    if (ep.Metadata != null)
                    {
                        if (string.IsNullOrEmpty(ep.Metadata.FilePath))
                        {
                            continue;
                        }
                        if (ep.Metadata.FilePath.Equals(filePath))
                        {
                            return ep.Metadata;
                        }
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Reads the file line by line and joins the lines with CRLF, so the parser gets uniform
        /// line endings; the parser advances LUID, and a null result from it is passed back as
        /// null.
        /// </summary>
        private ItemPodcast MakePodcastFromFile(EStorageType eMemType, FileInfo file, ref int LUID)
        {
            ItemPodcast itemPodcast = null;
            StringBuilder buffer = new StringBuilder();
            string szLine = null;
            using (StreamReader reader = file.OpenText())
            {
                while ((szLine = reader.ReadLine()) != null)
                {
                    buffer.Append(szLine);
                    buffer.Append("\r\n");
                }
            }

            itemPodcast = PodcastXMLParseHelper.ParseItemPodcast(buffer.ToString(), ref LUID);

            if(itemPodcast == null)
            {
                return null;
            }

            itemPodcast.StorageType = eMemType;

            return itemPodcast;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Channels and episodes are handled differently, each device
        /// step is started on the dispatcher and waited on for up to 10 seconds, and a timed-out
        /// wait is not checked, so the loop goes on to the next item.
        /// </summary>
        public void ThreadDeleteItems(object obj)
        {
            _deleteCanceled = false;
            int nTaskId = StartTask(Res.MSG_PodcastDele2, Res.MSG_PodcastDeleteComplete, new Action<ITaskProvider>(Delete_Aborted));

            // The view model's IsNeedLoadDataInFileEvent flag is turned off for the run and
            // restored to its earlier value at the end.
            bool NeedLoadDataInFileEventBeforeRun = _vm.IsNeedLoadDataInFileEvent;
            _vm.IsNeedLoadDataInFileEvent = false;
            List<ItemPodcast> deleteList = obj as List<ItemPodcast>;
            int nIndex = 0;
            foreach (ItemPodcast podcast in deleteList)
            {
                if (_deleteCanceled)
                {
                    break;
                }

                // A channel is removed from Podcasts, its local folder is deleted, and then the
                // device folder holding its XML is deleted.
                if (podcast.Episode == false)//채널삭제
                {
                    Podcasts.Remove(podcast);

                    ////////////////////////////PC쪽 파일 제거///////////////////////////////////////////
                    string localXmlPath = podcast.GetLocalXMLPath(Plugin.DeviceHelper.DeviceName);
                    string deviceXmlPathParent = PathStringHelper.GetParent(podcast.XMLFilePath);
                    DirectoryInfo dirInfo = new DirectoryInfo(PathStringHelper.GetParent(localXmlPath));
                    if (dirInfo.Exists)
                    {
                        try
                        {
                            // Recursive delete of the local channel folder; if that raises
                            // IOException, only the local XML file is deleted.
                            dirInfo.Delete(true);
                        }
                        catch (IOException e)
                        {
                            PodcastLog.Log(e.StackTrace);
                            File.Delete(localXmlPath);
                        }
                    }

                    _waitHandle.Reset();
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Plugin.DeviceHelper.Delete(GetDevConnectionInfo(podcast.StorageType), deviceXmlPathParent, null, new ExecCallback(DeletePodcastProgress));
                    }));
                    // Released by DeletePodcastProgress when the device delete reports End.
                    _waitHandle.WaitOne(10000);
                }
                else//에피소드 삭제
                {
                    {
                        // An episode is removed from its parent channel. The channel XML is then
                        // rewritten without it and sent back to the device, and finally its media
                        // file is deleted locally and on the device.
                        ItemPodcast parentChannel = podcast.Parent;
                        parentChannel.Children.Remove(podcast);//Paretn에서 child 제거
                        //파일 삭제 작업

                        string localXmlFile = podcast.GetLocalXMLPath(Plugin.DeviceHelper.DeviceName);
                        string szDest = PathStringHelper.GetParent(podcast.XMLFilePath);
                        bool bExistXmlFileInLocalPath = true;
                        // When no local copy of the channel XML exists, the dispatched step first
                        // looks for it with IsExistFileInDevice and copies the returned path to
                        // the local location.
                        if(!File.Exists(localXmlFile))
                        {
                            bExistXmlFileInLocalPath = false;
                        }

                        _waitHandle.Reset();
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            IDeviceConnectionInfo info = GetDevConnectionInfo(podcast.StorageType);
                            if(!bExistXmlFileInLocalPath)
                            {
                                string findFile = Plugin.DeviceHelper.IsExistFileInDevice(info, szDest, Path.GetFileName(podcast.XMLFilePath), false, true);
                                // Nothing found means there is nothing to rewrite, so the wait is
                                // released at once and the XML step is skipped.
                                if (string.IsNullOrEmpty(findFile))
                                {
                                    _waitHandle.Set();
                                    return;
                                }
                                File.Copy(findFile, localXmlFile);
                            }

                            // The device XML is deleted without a callback before the edited local
                            // copy is transferred into the same folder; the wait below ends on the
                            // End reported for that transfer.
                            Plugin.DeviceHelper.Delete(GetDevConnectionInfo(podcast.StorageType), parentChannel.XMLFilePath, null, null);
                            PodcastXMLParseHelper.DeleteEpisodeXML(localXmlFile, podcast);
                            PodcastLog.Log("시작");

                            Plugin.DeviceHelper.TransferToDevice(info, new string[] { localXmlFile }, szDest, new ExecCallback(DeletePodcastProgress), false);
                        }));
                        _waitHandle.WaitOne(10000);

                        string localMediaFile = podcast.GetLocalMediaPath(Plugin.DeviceHelper.DeviceName);
                        // An empty local media path skips this whole step, so neither the local
                        // nor the device media file is deleted.
                        if (!localMediaFile.Equals(string.Empty))
                        {
                            _waitHandle.Reset();
                            Action deletePodcastMediaFileAction = () =>
                                {
                                    FileInfo localMediaInfo = new FileInfo(localMediaFile);
                                    if (localMediaInfo.Exists)
                                    {
                                        try
                                        {
                                            localMediaInfo.Delete();
                                        }
                                        catch (IOException ioe)
                                        {
                                            PodcastLog.Log(ioe.StackTrace);
                                        }
                                    }
                                    PodcastLog.Log("Try Delete: {0}", podcast.Metadata.FilePath);
                                    // The device delete uses Metadata.FilePath, which
                                    // GetMetadataWithPlay keeps as the device path even when
                                    // metadata is read from the local copy.
                                    Plugin.DeviceHelper.Delete(GetDevConnectionInfo(podcast.StorageType), podcast.Metadata.FilePath, null, new ExecCallback(DeletePodcastProgress));

                                };
                            Application.Current.Dispatcher.BeginInvoke(deletePodcastMediaFileAction);
                            _waitHandle.WaitOne(10000);
                        }
                    }
                }
                nIndex++;
                // Integer percentage of items handled, for example 3 items give 33, 66 and 100.
                SetTaskProgress(nTaskId, (nIndex * 100) / deleteList.Count);
            }
            _vm.IsNeedLoadDataInFileEvent = NeedLoadDataInFileEventBeforeRun;
            // The task ends as failed when the delete was canceled.
            EndTask(nTaskId, !_deleteCanceled, Res.MSG_PodcastDeleteComplete, new Action<ITaskProvider>(Delete_Aborted));

            _vm.RefreshDataTableForThread();
        }

        /// <summary>
        /// Sets _deleteCanceled, which ThreadDeleteItems reads only between items, so the item in
        /// progress still finishes or times out. It then unhooks itself, deregisters and aborts the
        /// task, and clears the loading indicators.
        /// </summary>
        protected void Delete_Aborted(ITaskProvider obj)
        {
            ReleaseTaskProvider(obj);
            _deleteCanceled = true;

            obj.Aborted -= Delete_Aborted;
            obj.Title = Res.MSG_PodcastDelete1;
            Plugin.PluginHost.ProgressManager.DeRegisterTask(obj);
            obj.Abort();

            Plugin.IsLoading = false;

            _vm.IsUsedSideBarLoading = false;
            _vm.ShowLoadingAnimation = false;
        }

        /// <summary>
        /// Logs each deleted file and releases _waitHandle on End. It also serves as the transfer
        /// callback for the rewritten episode XML, and it always returns true.
        /// </summary>
        private bool DeletePodcastProgress(CallbackInfo info)
        {
            if (info.Status == CallStatus.Delete)
            {
                PodcastLog.Log("Deleted:{0}", info.FileInfo.Path);
            }
            else if (info.Status == CallStatus.End)
            {
                PodcastLog.Log("종료");
                PodcastLog.Log("Deleted End");
                _waitHandle.Set();
            }
            return true;
        }


        /// <summary>
        /// Plays only the first episode, and only from a local media file; an empty local path
        /// returns without playing.
        /// </summary>
        protected override void PlayFiles(List<ItemPodcast> listEpisodes)
        {
            if (listEpisodes.Count == 0)
            {
                return;
            }

            ItemPodcast episode = listEpisodes[0];
            string filePath = episode.GetLocalMediaPath(Plugin.DeviceHelper.DeviceName);
            if (filePath.Equals(string.Empty))
            {
                return;
            }

            // Zero-duration metadata is filled in from the local file before playback starts.
            GetMetadataWithPlay(ref episode, filePath);
            Plugin.Player.Source = filePath;
            // The player caption shows the episode name, a bar, then the channel name.
            Plugin.Player.DisplayMessageMain = episode.PodcastName + @" | " + episode.Parent.PodcastName;
            episode.PlayState = PlayStatus.Play;
            _vm.PlayingEpisode = episode;
            Plugin.Player.Play();
            _vm.RefreshDataTableForThread();
        }

        /// <summary>
        /// Metadata with a non-zero duration is kept. Otherwise it is read from the local file, and
        /// the old FilePath is copied into the new object so the device path is kept for later
        /// device lookups and deletes. For video the old thumbnail is kept as well.
        /// </summary>
        private void GetMetadataWithPlay(ref ItemPodcast item, string localFilePath)
        {
            if (item.PodcastClass.Equals(PodcastClass.Audio))
            {
                AudioMetadata oldMetaData = item.Metadata as AudioMetadata;
                if (oldMetaData.Duration != 0)
                {
                    return;
                }
                AudioMetadata newMetaData = null;
                Plugin.PluginHost.MetadataManager.GetAudioMetadata(localFilePath, out newMetaData);
                if (newMetaData != null)
                {
                    newMetaData.FilePath = oldMetaData.FilePath;
                    item.Metadata = newMetaData;
                }
                else
                {
                    PodcastLog.OutputDebugString(@"[DevicePodcast][GetMetadataWithPlay] Metadata is null");
                }
            }
            else
            {
                VideoMetadata oldMetaData = item.Metadata as VideoMetadata;
                if (oldMetaData.Duration != 0)
                {
                    return;
                }
                VideoMetadata newMetaData = null;

                object thumbnail = oldMetaData.Thumbnail;
                Plugin.PluginHost.MetadataManager.GetVideoMetadata(localFilePath, ref newMetaData, true);
                if (thumbnail != null && newMetaData != null)
                {
                    newMetaData.Thumbnail = thumbnail;
                }
                if (newMetaData != null)
                {
                    newMetaData.FilePath = oldMetaData.FilePath;
                    item.Metadata = newMetaData;
                }
                else
                {
                    PodcastLog.OutputDebugString(@"[DevicePodcast][GetMetadataWithPlay] Metadata is null");
                }
            }
        }


        /// <summary>
        /// Runs on a new thread. Each channel's XML, image and media files are copied from the
        /// source device into a local folder named after the folder holding the channel XML, for
        /// example a channel XML under MyShow goes to the target root plus \MyShow. It waits on
        /// _transferWaitHandler without a timeout and then passes _transfered to the callback on
        /// the dispatcher before clearing it.
        /// </summary>
        private void SaveToPC(PodcastDataCollection collection, IDeviceInfo devInfoSouce, string szTargetRoot, TransferEndCallback transferEndCallback)
        {
            System.Threading.Thread Th = new Thread(delegate(object e)
            {
                IDeviceHelper SrcDeviceHelper = Plugin.PluginHost.DeviceCenter.GetDeviceHelper(devInfoSouce);

                foreach (PodcastData data in collection)
                {
                    IDeviceConnectionInfo conInfo = DeviceOperatorBase.GetDeviceConnectionInfo(data, SrcDeviceHelper);

                    List<string> listSource = new List<string>();
                    string channelPath = data.ChannelXMLPath;
                    string channelImagePath = data.ChannelImagePath;
                    string channelName = PathStringHelper.GetPathName(PathStringHelper.GetParent(channelPath));
                    string localPath = PathStringHelper.AppendPath(szTargetRoot, channelName);

                    DirectoryInfo TempFolder = new DirectoryInfo(localPath);
                    if (TempFolder.Exists == false) TempFolder.Create();

                    listSource.Add(channelPath);
                    listSource.Add(channelImagePath);
                    listSource.AddRange(data.PostMediaPaths);
                    _transferWaitHandler.Reset();

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Plugin.DeviceHelper.TransferToPC(conInfo, listSource.ToArray(), 0, localPath, TransferingCallback, true);
                    }));
                    _transferWaitHandler.WaitOne();
                }

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (transferEndCallback != null) transferEndCallback(_transfered);
                    _transfered.Clear();
                }));
            });

            Th.Start();
        }

        /// <summary>
        /// Two phases: copy from the source device into the local temp folder, then transfer that
        /// folder to the destination. Phase one is waited on for up to 360 seconds, released by
        /// TransferPCTempEnd; on timeout it returns without calling transferEndCallback.
        /// </summary>
        public override void SaveToDevice(PodcastDataCollection collection, IDeviceInfo devInfoSouce, IDeviceConnectionInfo connInfoDestination, TransferEndCallback transferEndCallback)
        {
            string DefaultFolder = @"C:\Temp\MTPPodcastTemp";
            TransferEndCallback localTransferEndCallback = new TransferEndCallback(TransferPCTempEnd);

            _waitHandle.Reset();
            SaveToPC(collection, devInfoSouce, DefaultFolder, localTransferEndCallback);
            bool signal = _waitHandle.WaitOne(360000);
            if(signal == false)
            {
                PodcastLog.Log("타임아웃");
                return;
            }
            SaveToDeviceFromPCTemp(DefaultFolder, connInfoDestination, transferEndCallback);
        }

        /// <summary>
        /// End callback for SaveToPC; the file list is ignored and only the waiting SaveToDevice is
        /// released.
        /// </summary>
        public void TransferPCTempEnd(List<string> fileList)
        {
            _waitHandle.Set();
        }


        /// <summary>
        /// Each subfolder of the temp root becomes one PodcastData: a file whose extension ends in
        /// xml gives the channel XML, one ending in jpg gives the image, and the rest are media.
        /// With several XML or jpg files in a folder the last one seen wins, and files lying
        /// directly in the root are ignored.
        /// </summary>
        private void SaveToDeviceFromPCTemp(string targetRoot, IDeviceConnectionInfo connInfoDestination, TransferEndCallback transferEndCallback)
        {
            DirectoryInfo TempFolder = new DirectoryInfo(targetRoot);
            if (TempFolder.Exists == false) return;
            DirectoryInfo[] folders = TempFolder.GetDirectories();

            PodcastDataCollection collection = new PodcastDataCollection();
            collection.DropSource = DragFromType.FromPC;

            foreach (DirectoryInfo folder in folders)
            {
                List<string> listSource = new List<string>();
                PodcastData data = new PodcastData();
                FileInfo[] files = folder.GetFiles();
                foreach (FileInfo file in files)
                {
                    // Extension includes the dot and is lowered first, so .XML and .xml both
                    // match.
                    if (file.Extension.ToLower().EndsWith(@"xml"))
                    {
                        data.ChannelXMLPath = file.FullName;
                    }

                    else if (file.Extension.ToLower().EndsWith(@"jpg"))
                    {
                        data.ChannelImagePath = file.FullName;
                    }

                    else
                    {
                        listSource.Add(file.FullName);
                    }
                }
                data.PostMediaPaths = listSource.ToArray();
                collection.Add(data);
            }
            TransferToDevice(collection, connInfoDestination, transferEndCallback);

        }

        /// <summary>
        /// Playlists are not offered for MTP devices, so GetPlaylistProvider returns null.
        /// </summary>
        public override bool IsSupportPlaylist()
        {
            return false;
        }

        public override DevicePodcastPlayList GetPlaylistProvider()
        {
            return null;
        }
    }
}
