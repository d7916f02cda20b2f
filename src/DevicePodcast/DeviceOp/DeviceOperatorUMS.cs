/*
 * Reads podcasts that are stored as folders on a connected device's file system, and plays or
 * deletes them, reporting results back to the view model. Loading and deleting run on thread-pool
 * workers. The load worker waits until the device helper reports no current task. Then, holding a
 * lock on this operator, it rebuilds the shared Podcasts list: it scans each ready connection's
 * root directory, parses the first XML file in each subfolder, and attaches audio or video
 * metadata to every episode. Both workers report through StartTask, SetTaskProgress and EndTask,
 * and both end by asking the view model to refresh its data table. Playback hands the shared
 * player a playlist flattened from the view model's current podcasts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evvinor.Plugin.DevicePodcast.Model;
using Evvinor.Interface.Multimedia.Metadata;
using System.IO;
using System.Threading;
using Evvinor.UI.Dialogs;
using Evvinor.Locale.Resources;
using System.Diagnostics;
using Evvinor.Interface.Multimedia.MediaPlay;
using System.Windows.Threading;
using Evvinor.Interface.MainUI;
using System.Windows;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;

namespace Evvinor.Plugin.DevicePodcast.DeviceOp
{
    /// <summary>
    /// Device operator that works on episode files and podcast XML directly through file paths on
    /// the device's storage.
    /// </summary>
    public class DeviceOperatorUMS : DeviceOperatorBase
    {
        // 팟캐스트 삭제중 사용자가 취소했는가?
        bool _deleteCanceled = false;
        public DeviceOperatorUMS(DevicePodcastVM vm)
            : base(vm)
        {
        }

        /// <summary>
        /// Returns at once, while ThreadLoadItems fills Podcasts later on a pool thread. Callers
        /// must not expect the list to be ready when this returns.
        /// </summary>
        public override void ListAllPodcastFromDevice()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadLoadItems));
        }

        public override void PlayEpisodes(List<ItemPodcast> episodes)
        {
            // Only the first episode decides the outcome, so the list must hold at least one item
            // or indexing throws.
            ItemPodcast itemPodcast = episodes[0];
            if (null == itemPodcast.Metadata)
            {
                EvvinorMessageBox.Show(Res.MSG_ErrFindFile);
                return;
            }

            //File Exists?
            //선택된 음원의 파일이 있는지 확인한다.
            if (File.Exists(itemPodcast.Metadata.FilePath))
            {
                //있으면 그냥 재생
                PlayFiles(episodes);
            }
            else
            {
                //없으면 상세정보를 가져온다.
                EStorageType storType = itemPodcast.StorageType;
                // The file is missing, so the connection info for that episode's storage type is
                // fetched before the user is asked whether to refresh the device info.
                GetDevConnectionInfo(storType);

                // If the user accepts, the view model is reset and the grid reloaded; otherwise
                // the episodes are flagged as broken links.
                if(_vm.PopupRefreshDeviceInfo())
                {
                    _vm.Init();
                    _vm.LoadGridViewCommand_Execute(null);
                }
                else
                {
                    // 파일을 찾지 못했습니다. 표시.
                    foreach (ItemPodcast podcast in Podcasts)
                    {
                        foreach (ItemPodcast episode in podcast.Children)
                        {
                            // Every episode on the same storage type is flagged, not just the one
                            // the user picked, because they share the storage whose file was not
                            // found.
                            if (episode.StorageType == storType)
                            {
                                episode.LinkError = true;
                            }
                        }
                    }
                }

                itemPodcast = null;
                // Runs in both branches, so the grid shows either the reload or the LinkError
                // flags.
                _vm.RefreshDataTableForThread();
            }
        }

        public override void DeletePodcastItems(List<ItemPodcast> deleteItems)
        {
            // The list travels as the work item's state object, and ThreadDeleteItems casts it
            // back.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadDeleteItems), deleteItems);
        }

        /// <summary>
        /// Pool-thread worker behind ListAllPodcastFromDevice. It rebuilds Podcasts from the device
        /// and drives the progress task from start to end.
        /// </summary>
        private void ThreadLoadItems(object obj)
        {
            // Stays 0 if StartTask throws, and the catch block then passes 0 to EndTask.
            int nTaskID = 0;     //작업 중인 작업의 ID.
            try
            {
                // This method sets the loading flag but does not clear it; Delete_Aborted is one
                // place shown that sets it back to false.
                Plugin.IsLoading = true;

                // Registers a progress task with start and completion messages, and passes
                // Load_Aborted as the callback for a user abort.
                nTaskID = StartTask(String.Format(Res.MSG_LoadPodcastFromDevice, _vm.CheckedDeviceName)
                                    , String.Format(Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName)
                                    ,Load_Aborted);

                // Polls once a second until GetCurrentTask returns null or empty, so the scan does
                // not overlap another device task. There is no timeout, so the worker waits for as
                // long as a task is reported.
                while (true)
                {
                    string currentTask = Plugin.DeviceHelper.GetCurrentTask();
                    if (string.IsNullOrEmpty(currentTask))
                        break;
                    Thread.Sleep(1000);
                }

                lock (this) // C# finally 문 내 exception 처리.
                {
                    PodcastLog.Log("ThreadLoadItems(+)");
                    // The list is rebuilt from scratch on every run, so results from an earlier
                    // scan never remain.
                    Podcasts.Clear();

                    List<IDeviceConnectionInfo> list = GetAvaliableConnections();
                    //모든 연결된 디바이스에 대해
                    int LUID = 1;//장치내의 팟캐스트 고유값. 이게 필요한 개이유는 로컬에 있는 파일을 구분해야하기 때문. 여러번 팟캐스트를 호출해 와도 구분할수 있어야함.
                    foreach (IDeviceConnectionInfo info in list)
                    {
                        // A connection whose drive is not ready is skipped without any progress
                        // update.
                        if (Plugin.DeviceHelper.IsDriveReady(info))
                        {
                            EStorageType eMemType = GetStorageType(info);
                            string szRootPath = GetDevRootPath(eMemType);
                            PodcastLog.Log("szRootPath : {0}", szRootPath);
                            DirectoryInfo rootDir = new DirectoryInfo(szRootPath);
                            if (!rootDir.Exists)
                            {
                                // A missing root counts as finished for this connection: progress
                                // jumps to 100 and the next connection is scanned.
                                SetTaskProgress(nTaskID, 100);
                                continue;
                            }

                            // Each subfolder of the root is treated as one podcast.
                            DirectoryInfo[] arrChildren = rootDir.GetDirectories();
                            string szMediaPath = GetDevRootPath(info);

                            int i = 0;
                            foreach (DirectoryInfo dir in arrChildren)
                            {
                                // Cancellation is checked once per folder. This break leaves the
                                // folder loop, and the check after it leaves the connection loop.
                                if (this._vm.LoadCanceled)
                                    break;

                                // Folders named "null" in any letter case are skipped.
                                if (dir.Name.ToLower().Equals("null"))
                                    continue;

                                // Only the first XML file in a folder is parsed; folders without
                                // one are skipped.
                                FileInfo[] arrFiles = dir.GetFiles("*.xml");
                                if (arrFiles.Length == 0)
                                    continue;

                                FileInfo fileInfo = arrFiles[0];
                                // LUID is passed by reference, so the parser can keep advancing
                                // one counter across every folder and connection in this run.
                                ItemPodcast podcast = MakePodcastFromFile(eMemType, fileInfo, ref LUID);
                                if (podcast == null)
                                {
                                    PodcastLog.Log("XML 형식이 잘못되었습니다.");
                                    continue;
                                }

                                //검증로직 추가 - 팟캐스트 이름이 NULL이면 Channel Url을 이름에 넣어준다.
                                if (String.IsNullOrEmpty(podcast.PodcastName) && !String.IsNullOrEmpty(podcast.PodcastUrl))
                                {
                                    podcast.PodcastName = podcast.PodcastUrl;
                                }

                                podcast.XMLFilePath = fileInfo.FullName;

                                if (!podcast.ImageURL.Contains("http://") && !podcast.ImageURL.Contains("https://"))
                                {
                                    podcast.ImageURL = PathStringHelper.AppendPath(PathStringHelper.GetParent(podcast.XMLFilePath), podcast.ImageURL);
                                }

                                //파일명
                                foreach (ItemPodcast episode in podcast.Children)
                                {
                                    // Episode files are looked up under the media root, in a
                                    // folder with the same name as the podcast folder, using the
                                    // trimmed file name from the XML.
                                    string strFilePath = PathStringHelper.AppendPath(szMediaPath, dir.Name, episode.MediaFileName.Trim());

                                    MetadataBase metadata = null;
                                    if (File.Exists(strFilePath))
                                    {
                                        // Only the Audio and Video classes read metadata, so an
                                        // episode of any other class keeps null metadata.
                                        if (episode.PodcastClass.Equals(PodcastClass.Audio))
                                        {
                                            AudioMetadata am = null;
                                            Plugin.PluginHost.MetadataManager.GetAudioMetadata(strFilePath, out am);
                                            metadata = am;
                                        }
                                        else if (episode.PodcastClass.Equals(PodcastClass.Video))
                                        {
                                            VideoMetadata videoMeta = null;
                                            Plugin.PluginHost.MetadataManager.GetVideoMetadata(strFilePath, out videoMeta);
                                            metadata = videoMeta;
                                        }

                                        // Metadata could not be read and the codec pack is not
                                        // installed. The user is offered the installer, and this
                                        // worker blocks on the handle until the UI-thread prompt
                                        // or install has finished, still holding the lock on this
                                        // operator.
                                        if (null == metadata && !Plugin.PluginHost.MyfreeCodecChecker.MyfreeCodecInstalled())
                                        {
                                            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset);

                                            handle.Reset();
                                            InstallMyfreeCodec(handle);
                                            handle.WaitOne();
                                            // Closes the current load task before any restart, so
                                            // the restarted load can open a task of its own.
                                            EndTask(nTaskID, !_vm.LoadCanceled, null, Load_Aborted);

                                            // After a successful install, the whole load is
                                            // scheduled again on the UI thread and this run
                                            // returns. That releases the lock, and the new run
                                            // clears Podcasts and rereads all metadata. If the
                                            // pack is still missing, the scan goes on and this
                                            // episode keeps null metadata.
                                            if (Plugin.PluginHost.MyfreeCodecChecker.MyfreeCodecInstalled())
                                            {
                                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    //메타데이터를 다시 읽는다.                                              
                                                    ListAllPodcastFromDevice();
                                                }));
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The exact file is absent, so any file with the same base
                                        // name is tried. For example, if ep1.mp3 is gone but
                                        // ep1.m4a exists, the pattern ep1.* finds it.
                                        string strBaseName = (strFilePath.LastIndexOf('.') >= 0) ? strFilePath.Substring(0, strFilePath.LastIndexOf('.')) : strFilePath;
                                        strBaseName = PathStringHelper.GetPathName(strBaseName);

                                        DirectoryInfo dirInfo = new DirectoryInfo(PathStringHelper.GetParent(strFilePath));

                                        FileInfo[] found = dirInfo.GetFiles(strBaseName + ".*");
                                        // Only the first match is read, because both branches
                                        // break after reading. For an episode whose class is
                                        // neither Audio nor Video, no match is read.
                                        foreach (FileInfo foundFile in found)
                                        {
                                            if (episode.PodcastClass.Equals(PodcastClass.Audio))
                                            {
                                                AudioMetadata am = null;
                                                Plugin.PluginHost.MetadataManager.GetAudioMetadata(foundFile.FullName, out am);
                                                metadata = am;
                                                break;
                                            }
                                            else if (episode.PodcastClass.Equals(PodcastClass.Video))
                                            {
                                                VideoMetadata videoMeta = null;
                                                Plugin.PluginHost.MetadataManager.GetVideoMetadata(foundFile.FullName, out videoMeta);
                                                metadata = videoMeta;
                                                break;
                                            }
                                        }
                                    }

                                    // Null metadata marks an episode whose file was not found or
                                    // could not be read; PlayEpisodes treats this as a missing
                                    // file.
                                    episode.Metadata = metadata;
                                }
                                Podcasts.Add(podcast);

                                // Progress is reported per folder of the current connection and
                                // restarts at 0 for each connection. For example, the 3rd of 4
                                // folders gives 3*100/4 = 75.
                                SetTaskProgress(nTaskID, (++i) * 100 / arrChildren.Length);
                            }

                            if (this._vm.LoadCanceled)
                            {
                                break;
                            }
                        }
                    }
                    // The task counts as successful only when the user did not cancel the load.
                    EndTask(nTaskID, !_vm.LoadCanceled, String.Format(Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName), Load_Aborted);

                    if (!this._vm.LoadCanceled)
                    {
                        //기기로 부터 데이타의 로드가 완료 되었을 경우에만.
                        _vm.ListEnd();
                    }

                    // Always asks for a refresh, so even a cancelled or partial scan is shown.
                    _vm.RefreshDataTableForThread();
                    PodcastLog.Log("ThreadLoadItems(-)");
                }
            }
            catch (Exception e)
            {
                PodcastLog.Log(e.StackTrace);
                // Any exception is treated as a cancellation, so the task ends as not successful
                // and ListEnd is not reached.
                _vm.LoadCanceled = true;
                EndTask(nTaskID, !_vm.LoadCanceled, String.Format(Res.MSG_CompleteLoadPodcastFromDevice, _vm.CheckedDeviceName), Load_Aborted);
            }
            
        }

        /// <summary>
        /// Runs synchronously on the UI thread through Dispatcher.Invoke. The handle is set on
        /// every path (declined, installed, or failed to start), so the waiting load worker always
        /// resumes. The UI thread is blocked while WaitForExit waits for the installer.
        /// </summary>
        private void InstallMyfreeCodec(EventWaitHandle handle)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var msg = Res.MSG_InstallMyfreeCodecForAdding;
                if (EvvinorMessageBox.Show(msg, Res.MNU_MYFREE_TITLE, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Process proc = new Process();
                    proc.EnableRaisingEvents = false;
                    // The installer is expected at a fixed path under the application's install
                    // folder.
                    proc.StartInfo.FileName = PathStringHelper.AppendPath(Plugin.PluginHost.EnvironVar.InstallPath, "External\\MediaModules\\MyFreeCodecPack.exe");

                    try
                    {
                        proc.Start();
                        proc.WaitForExit();                        
                        handle.Set();
                    }
                    catch (Exception)
                    {
                        // Error
                        handle.Set();
                    }
                }
                else
                {
                    handle.Set();
                }
            }));
            return;
        }        

        /// <summary>
        /// 단말에 위치한 Podcast를 Kies에 등록한다.
        /// </summary>
        /// <param name="eMemType"></param>
        /// <param name="file"></param>
        /// <param name="LUID"></param>
        /// <returns></returns>
        private ItemPodcast MakePodcastFromFile(EStorageType eMemType, FileInfo file, ref int LUID)
        {
            //device ItemPodcast
            ItemPodcast dItemPodcast = null;
            /*
            UTF-8으로 읽어주지 않으면 다국어 표시시에 문자가 깨진다.
            UTF-8으로 세팅하면 깨짐. 기본(null) 적용시는 표시됨.
            */
            StringBuilder sbResult = new StringBuilder();
            string readLine = null;
            // Reads the file line by line and rejoins the lines with CRLF, so the parser gets the
            // whole text with uniform line endings.
            using (StreamReader readXmlStreamReader = file.OpenText())
            {
                while ((readLine = readXmlStreamReader.ReadLine()) != null)
                {
                    sbResult.Append(readLine);
                    sbResult.Append("\r\n");
                }
            }
            // Returns null when the XML cannot be recognised, and the caller then skips that
            // folder.
            dItemPodcast = PodcastXMLParseHelper.ParseItemPodcast(sbResult.ToString(), ref LUID);

            if (dItemPodcast == null)
            {
                //xml을 인식할 수 없는 경우
                return null;
            }

            // The storage type is stored on the podcast so that PlayEpisodes can flag every
            // episode on the same storage when a file is missing.
            dItemPodcast.StorageType = eMemType;

            return dItemPodcast;
        }

        /// <summary>
        /// Plays the first episode and hands the player a playlist of all current podcasts, so next
        /// and previous can move beyond the given list. The first episode's Metadata must be
        /// non-null; PlayEpisodes checks this before calling.
        /// </summary>
        protected override void PlayFiles(List<ItemPodcast> listEpisodes)
        {
            if (listEpisodes.Count == 0)
                return;

            ItemPodcast itemPodcast = listEpisodes[0];

            string filePath = itemPodcast.Metadata.FilePath;

            DevicePodcastPlayList lp = GetPlaylistProvider();
            // The index is found by episode ID, and it is -1 when the episode is not among the
            // view model's current podcasts.
            lp.CurrentIndex = lp.GetIndexOf(itemPodcast);

            Plugin.Player.PlayListProvider = lp;

            // Source is only reassigned when the path differs, so the same file is not reset on
            // the player.
            if (Plugin.Player.Source != filePath)
            {
                Plugin.Player.Source = filePath;
            }

            // Shows the episode name and its parent podcast's name separated by " | ".
            Plugin.Player.DisplayMessageMain = itemPodcast.PodcastName + " | " + itemPodcast.Parent.PodcastName;
            
            itemPodcast.PlayState = PlayStatus.Play;
            _vm.PlayingEpisode = itemPodcast;
            
            Plugin.Player.Play();
            _vm.RefreshDataTableForThread();
        }

        /// <summary>
        /// Pool-thread worker behind DeletePodcastItems. It removes each item from the in-memory
        /// tree and from the device, and reports progress per item.
        /// </summary>
        public void ThreadDeleteItems(object obj)
        {
            // Reset at the start of every run. Delete_Aborted sets it, and the loop checks it once
            // per item, so the item being deleted is finished before the loop stops.
            _deleteCanceled = false;
            int nTaskID = StartTask(Res.MSG_PodcastDele2, Res.MSG_PodcastDeleteComplete, Delete_Aborted);

            // Podcast 사이즈 계속 사용하기 위해, podcasts.Count 보다 삭제한 podcast 개수만큼을 미리 빼는 개념이 필요함. 
            // parsing 중인 파일이 더이상 parsing이 없을 경우 knice UI data를 잘못 갱신할 수 있으니 일시적으로 overlapping 방지해야함.
            bool prevNeedLoadData = this._vm.IsNeedLoadDataInFileEvent;
            this._vm.IsNeedLoadDataInFileEvent = false;
            // The state object must be the List<ItemPodcast> queued by DeletePodcastItems, or the
            // cast yields null.
            List<ItemPodcast> deleteItems = obj as List<ItemPodcast>;

            int i = 0;
            foreach(ItemPodcast deleteItem in deleteItems)
            {
                if (this._deleteCanceled == true)
                    break;               

                // A non-episode item is a whole podcast. It is removed from Podcasts and its
                // folder is deleted recursively. If that fails, only its XML file is deleted, and
                // a second failure is just logged.
                if (!deleteItem.Episode)
                {
                    Podcasts.Remove(deleteItem);
                    // 디렉토리 통째로 삭제
                    DirectoryInfo parentDir = new DirectoryInfo(PathStringHelper.GetParent(deleteItem.XMLFilePath));
                    if (parentDir.Exists)
                    {
                        try
                        {
                            parentDir.Delete(true);
                        }
                        catch (Exception e)
                        {
                            PodcastLog.Log(e.StackTrace);
                            try
                            {
                                System.IO.File.Delete(deleteItem.XMLFilePath);
                            }
                            catch (Exception ex)
                            {
                                PodcastLog.Log(ex.StackTrace);
                            }
                        }
                    }
                }
                else
                {
                    // An episode is removed from its parent's Children, its entry is removed from
                    // the podcast XML, and its media file is deleted when metadata records a path.
                    ItemPodcast parentPodcast = deleteItem.Parent;
                    parentPodcast.Children.Remove(deleteItem);

                    // xml 파일 삭제
                    string xmlFilePath = deleteItem.XMLFilePath;
                    PodcastXMLParseHelper.DeleteEpisodeXML(xmlFilePath, deleteItem);
                    
                    // metadata 파일 삭제
                    if (deleteItem.Metadata != null)
                    {
                        string metaPath = deleteItem.Metadata.FilePath;
                        FileInfo metaInfo = new FileInfo(metaPath);
                        if (metaInfo.Exists)
                        {
                            try
                            {
                                metaInfo.Delete();
                            }
                            catch (Exception e)
                            {
                                PodcastLog.Log(e.StackTrace);
                            }
                        }
                    }
                }

                // For example, after the 2nd of 5 items, progress is 2*100/5 = 40.
                SetTaskProgress(nTaskID, ++i * 100 / deleteItems.Count);
            }

            // 원래 값으로 복원.
            this._vm.IsNeedLoadDataInFileEvent = prevNeedLoadData;
            // Completion counts as successful only when no abort arrived during the loop.
            EndTask(nTaskID, !_deleteCanceled, Res.MSG_PodcastDeleteComplete, Delete_Aborted);

            _vm.RefreshDataTableForThread();
        }

        /// <summary>
        /// Abort callback registered with the delete task. It sets the flag that stops
        /// ThreadDeleteItems after its current item, unsubscribes itself, deregisters and aborts
        /// the task, and clears the loading indicators.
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

        public override bool IsSupportPlaylist()
        {
            return true;
        }

        /// <summary>
        /// Builds a new playlist on every call from the view model's current podcasts, so it
        /// reflects their state at that moment.
        /// </summary>
        public override DevicePodcastPlayList GetPlaylistProvider()
        {
            List<ItemPodcast> currentItems = _vm.GetCurrentMemoryPodcasts();
            return new DevicePodcastPlayList(currentItems);
        }
    }
}
