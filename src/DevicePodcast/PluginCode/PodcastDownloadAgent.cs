/*
 * Downloads podcast episodes to disk with at most two downloads running at once and queues the
 * rest. DownloadPost adds a post to standbyPostQueue and hands an idle task to DownloadPostCore.
 * DownloadPostCore takes the head post, finds a file extension (from the URL, or by following
 * redirects), builds a unique, length-limited file name in a per-channel folder, moves the post to
 * downloadingPostQueue and starts an asynchronous download. When a download ends, the completion
 * handler sets the post's status, fills metadata on success or deletes the partial file, then
 * calls DownloadPostCore with the same task so that task either takes the next queued post or goes
 * back to the idle list. Handlers on both queues set the post status and subscribe to each
 * episode's cancel event, and Dispose detaches listeners, cancels queued posts and stops every web
 * client.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Linq;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;

namespace Evvinor.Plugin.DevicePodcast
{
    public class PodcastDownloadAgent : IDisposable
    {
        /// <summary>
        /// Upper bound for the numeric rename suffix; indexes stay below 1000, so they always fit
        /// the three-digit {2:000} format.
        /// </summary>
        private const int MAX_RENAME = 1000;
        /// <summary>
        /// Raised only for downloads that finish without error or cancellation, and carries the
        /// finished download info; Dispose removes every handler.
        /// </summary>
        public event DownloadPostCompletedHandler DownloadPostCompleted;

        /// <summary>
        /// Posts waiting for a free task, where index 0 is the next to start. Adding a post sets it
        /// to StandBy and subscribes to its cancel event, and removing it unsubscribes.
        /// </summary>
        ObservableCollection<PodcastDownloadInfo> standbyPostQueue = new ObservableCollection<PodcastDownloadInfo>();

        /// <summary>
        /// Posts currently being downloaded. Adding a post sets it to Downloading, and the
        /// completion handler removes it.
        /// </summary>
        ObservableCollection<PodcastDownloadInfo> downloadingPostQueue = new ObservableCollection<PodcastDownloadInfo>();

        // Kept as object: a field of the VM's (WPF) type would keep this class from loading without WPF (tests under Mono).
        object _devicePodcastVM;
        /// <summary>
        /// Casts the object field back to the VM type, so the VM type is only touched when this
        /// property is actually used.
        /// </summary>
        DevicePodcastVM devicePodcastVM { get { return (DevicePodcastVM)_devicePodcastVM; } set { _devicePodcastVM = value; } }

        /// <summary>
        /// Tasks that are free to start a download. DownloadPost takes one out, and
        /// DownloadPostCore puts it back when nothing is queued.
        /// </summary>
        List<PodcastDownloadTask> _standbyDownloadTask = new List<PodcastDownloadTask>();
        /// <summary>
        /// Every task created, idle or busy, so that Dispose can cancel and dispose all of them.
        /// </summary>
        List<PodcastDownloadTask> _downloadTasks = new List<PodcastDownloadTask>();

        /// <summary>
        /// Counts only active downloads, so posts still waiting in the standby queue do not make
        /// this true.
        /// </summary>
        public bool ExistDownloadingFile()
        {
            if (downloadingPostQueue.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The queue handlers are attached before any post can be added, so the first Add already
        /// sets a status.
        /// </summary>
        public PodcastDownloadAgent(DevicePodcastVM vm)
        {
            devicePodcastVM = vm;

            standbyPostQueue.CollectionChanged += new NotifyCollectionChangedEventHandler(OnStandbyPostQueueChanged);
            downloadingPostQueue.CollectionChanged += new NotifyCollectionChangedEventHandler(OnDownloadingPostQueueChanged);

            // Two tasks fix the limit at two concurrent downloads. Both tasks share the same
            // handlers, and the sender tells them apart.
            for (int i = 0; i < 2; i++)
            {
                PodcastDownloadTask task = new PodcastDownloadTask();

                task.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClient_DownloadProgressChanged);
                task.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClient_DownloadFileAsyncCompleted);

                _standbyDownloadTask.Add(task);
                _downloadTasks.Add(task);
            }

        }

        public void CancelAll()
        {

        }

		// 콜백으로 받은 e에서 CurrentDownloadLength, CurrentDownloadPercent를 갱신해줌
        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Events from anything other than a download task are ignored.
            PodcastDownloadTask currentTask = sender as PodcastDownloadTask;
            if (currentTask != null)
            {
                currentTask.DownloadInfo.CurrentDownloadLength = e.BytesReceived;
                currentTask.DownloadInfo.CurrentDownloadPercent = e.ProgressPercentage;

                // The task's own progress is still recorded when there is no VM; only the shared
                // display value is skipped.
                if (devicePodcastVM == null)
                {
                    return;
                }

                // Both tasks write the same VM property, so it shows whichever task reported last.
                devicePodcastVM.CurrentServiceDownload.CurrentTaskProgress = e.ProgressPercentage;
            }
        }

		/// <summary>
		/// e.Error가 발생하면 DownloadStatus를 Error로 해주고 deleteFile을 해줌. 
		/// 성공 시 DownloadStatus를 Success로 바꾸고 DownloadPostCompleted 이벤트를 발생시킴.
		/// 이후 standbyPostQueue의 다음 파일 다운로드를 수행
		/// </summary>

		/// <param name="sender">이벤트를 발생시킨 PodcastDownloadTask 객체</param>
		/// <param name="e">콜백으로 넘어온 정보</param>
        private void WebClient_DownloadFileAsyncCompleted(object sender, AsyncCompletedEventArgs e)
        {
            PodcastDownloadTask currentTask = sender as PodcastDownloadTask;
            if (currentTask != null)
            {
                 // The post leaves the downloading queue before its outcome is handled, whatever
                 // that outcome is. The Remove handler for that queue does not touch the status,
                 // so the status set below is the final one.
                 downloadingPostQueue.Remove(currentTask.DownloadInfo);

                try
                {
                    // A download counts as successful only with no error and no cancellation. The
                    // path and length come from the task, and the length is the last byte count
                    // the progress handler reported.
                    if (e.Error == null && !e.Cancelled)
                    {
                        currentTask.DownloadInfo.DownloadStatus = PodcastDownloadStatus.Success;
                        currentTask.DownloadInfo.PostInfo.FilePath = currentTask.DownloadFilePath;
                        currentTask.DownloadInfo.PostInfo.Length = currentTask.DownloadInfo.CurrentDownloadLength.ToString();

                        // A type containing "audio" is checked first, so a type mentioning both
                        // audio and video takes the audio path. Metadata failures are swallowed,
                        // so the post is still reported as a success, and any fields set before
                        // the failure keep their values.
                        if (currentTask.DownloadInfo.PostInfo.Type.Contains("audio"))
                        {
                            try
                            {
                                AudioMetadata audioMeta = null;
                                // If the out parameter comes back null, the next line throws, and
                                // the catch below ends the metadata fill.
                                devicePodcastVM.Plugin.PluginHost.MetadataManager.GetAudioMetadata(currentTask.DownloadInfo.PostInfo.FilePath, out audioMeta);
                                currentTask.DownloadInfo.PostInfo.Duration = audioMeta.Duration.ToString();
                                currentTask.DownloadInfo.PostInfo.DetailMediaTypeString = devicePodcastVM.Plugin.PluginHost.FileFormatManager.GetMediaTypeString(devicePodcastVM.Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(currentTask.DownloadInfo.PostInfo.FilePath));
                                currentTask.DownloadInfo.PostInfo.DRMProperty = audioMeta.DRMProperty.ToString();
                                currentTask.DownloadInfo.PostInfo.BitRate = audioMeta.BitRate.ToString();
                                currentTask.DownloadInfo.PostInfo.SamplingRate = audioMeta.SamplingRate.ToString();
                                currentTask.DownloadInfo.PostInfo.AudioCodec = audioMeta.Codec;
                            }
                            catch (System.Exception err)
                            {
                                //! 예외 발생 시, 무시.. Metadata 조회가 불가능 하더라도, 다운로드 완료 가능해 함
                            }
                        }
                        else if (currentTask.DownloadInfo.PostInfo.Type.Contains("video"))
                        {
                            try
                            {
                                VideoMetadata videoMeta = null;
                                devicePodcastVM.Plugin.PluginHost.MetadataManager.GetVideoMetadata(currentTask.DownloadInfo.PostInfo.FilePath, out videoMeta);
                                currentTask.DownloadInfo.PostInfo.Duration = videoMeta.Duration.ToString();
                                currentTask.DownloadInfo.PostInfo.DetailMediaTypeString = devicePodcastVM.Plugin.PluginHost.FileFormatManager.GetMediaTypeString(devicePodcastVM.Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(currentTask.DownloadInfo.PostInfo.FilePath));
                                // Video posts always get the DRM value None rather than reading it
                                // from the metadata.
                                currentTask.DownloadInfo.PostInfo.DRMProperty = EMediaProperty.None.ToString();
                                currentTask.DownloadInfo.PostInfo.BitRate = videoMeta.BitRate.ToString();
                                currentTask.DownloadInfo.PostInfo.AudioCodec = videoMeta.AudioCodec;
                                currentTask.DownloadInfo.PostInfo.VideoCodec = videoMeta.Codec;
                            }
                            catch (System.Exception err)
                            {
                                //! 예외 발생 시, 무시.. Metadata 조회가 불가능 하더라도, 다운로드 완료 가능해 함
                            }
                        }

                        // With no subscribers the event is skipped; the post is still marked
                        // Success.
                        if (DownloadPostCompleted != null)
                        {
                            DownloadPostCompleted(this, currentTask.DownloadInfo);
                        }
                    }
                    else if (e.Cancelled == false && e.Error != null)
                    {
                        currentTask.DownloadInfo.DownloadStatus = PodcastDownloadStatus.Error;
                        try
                        {
                            if (File.Exists(currentTask.DownloadFilePath))
                            {
                                File.Delete(currentTask.DownloadFilePath);
                            }
                        }
                        catch (System.Exception err)
                        {
                        }

                        currentTask.DownloadInfo.PostInfo.CancelDownload();
                    }

                    // Cancellation is checked on its own, so a cancelled download that also
                    // carries an error still ends as Cancel, and its partial file is removed.
                    if (e.Cancelled)
                    {
                        currentTask.DownloadInfo.DownloadStatus = PodcastDownloadStatus.Cancel;
                        try
                        {
                            if (File.Exists(currentTask.DownloadFilePath))
                            {
                                File.Delete(currentTask.DownloadFilePath);
                            }
                        }
                        catch (System.Exception err)
                        {
                        }
                    }

                    // The same task is reused, which keeps the queue draining. If nothing is
                    // waiting, DownloadPostCore returns the task to the idle list.
                    DownloadPostCore(currentTask);
                }
                catch (System.Exception err)
                {
                    //! Log File path
                    String tempLocalFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Quavilor";

                    // Any exception from the steps above, including the chained DownloadPostCore
                    // call, is appended as UTF-16 text to a log file under the ApplicationData
                    // folder.
                    File.AppendAllText(tempLocalFolder + "\\Log_Exception.log",
                        "\r\n" + DateTime.Now.ToString() + " :\r(Podcast:WebClient_DownloadFileAsyncCompleted)" + err.Source + err.Message + "\r\n", Encoding.Unicode);
                }

            }
        }

        private void OnStandbyPostQueueChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; Reset and the other actions change no status and
            // leave subscriptions untouched.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (object newItem in e.NewItems)
                        {
                            PodcastDownloadInfo _newItem = newItem as PodcastDownloadInfo;
                            if (_newItem != null)
                            {
                                _newItem.DownloadStatus = PodcastDownloadStatus.StandBy;
                                // This subscription lets a cancel request on a queued episode pull
                                // it out of the standby queue.
                                _newItem.PostInfo.DownloadCanceled += new DownloadCancelHandler(OnPostInfoDownloadCanceled);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (object oldItem in e.OldItems)
                        {
                            PodcastDownloadInfo _oldItem = oldItem as PodcastDownloadInfo;
                            if (_oldItem != null)
                            {
                                // Unsubscribing with a new delegate works because delegates
                                // compare equal by target and method.
                                _oldItem.PostInfo.DownloadCanceled -= new DownloadCancelHandler(OnPostInfoDownloadCanceled);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Cancels queued posts only; a post already downloading is not in this queue and is not
        /// affected here. The queue is copied with ToArray because removing items while enumerating
        /// the collection would throw. Every entry whose PostInfo is the same reference is removed,
        /// and its status is set to Cancel after removal, which overrides the StandBy set on Add.
        /// </summary>
        public void OnPostInfoDownloadCanceled(object obj, EventArgs args)
        {
            PodcastEpisodeItem postInfo = obj as PodcastEpisodeItem;
            if (postInfo != null)
            {
                PodcastDownloadInfo[] downList = standbyPostQueue.ToArray();
                foreach (PodcastDownloadInfo info in downList)
                {
                    if (info.PostInfo == postInfo)
                    {
                        standbyPostQueue.Remove(info);
                        info.DownloadStatus = PodcastDownloadStatus.Cancel;
                    }
                }
            }
        }

        /// <summary>
        /// Add sets Downloading. Remove only casts the items, because the final status is set by
        /// the completion handler.
        /// </summary>
        private void OnDownloadingPostQueueChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (object newItem in e.NewItems)
                        {
                            PodcastDownloadInfo _newItem = newItem as PodcastDownloadInfo;
                            if (_newItem != null)
                            {
                                _newItem.DownloadStatus = PodcastDownloadStatus.Downloading;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (object oldItem in e.OldItems)
                        {
                            PodcastDownloadInfo _oldItem = oldItem as PodcastDownloadInfo;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With no idle task, the post is queued unless it is already there. Otherwise it is
        /// appended and an idle task starts on the queue head. For example, the first two calls
        /// each start a task, and a third call only queues its post.
        /// </summary>
        public void DownloadPost(PodcastDownloadInfo downloadPost)
        {
            if (_standbyDownloadTask.Count == 0)
            {
                if (!standbyPostQueue.Contains(downloadPost))
                {
                    standbyPostQueue.Add(downloadPost);
                }
            }
            else
            {
                PodcastDownloadTask standbyTask = _standbyDownloadTask[0];
                // This path has no duplicate check, unlike the branch above.
                standbyPostQueue.Add(downloadPost);
                _standbyDownloadTask.Remove(standbyTask);

                DownloadPostCore(standbyTask);
            }
        }

        /// <summary>
        /// 같은 채널 프로그램의 이름이 담긴 디렉터리를 먼저 생성하고
        /// 중복된 파일 이름이 없도록 suffix를 추가해준다
        /// </summary>
        /// <param name="downloadTask">다운로드를 수행할 PodcastDownloadTask</param>
        private void DownloadPostCore(PodcastDownloadTask downloadTask)
        {
            // This is the only place a task returns to the idle list.
            if (standbyPostQueue.Count == 0)
            {
                _standbyDownloadTask.Add(downloadTask);
                return;
            }

            downloadTask.RestoreTask();

            PodcastDownloadInfo standbyPost = standbyPostQueue[0];

            string requestUri = standbyPost.PostInfo.Url;
            // The base folder and the sanitized channel title are joined by plain concatenation,
            // so any separator between them must already be part of folderForPodcastService.
            string subPath = devicePodcastVM.folderForPodcastService + ConvertAvailableFileName(standbyPost.PostInfo.ChannelTitle);

            // The channel folder is created before the empty-value check below.
            if (!Directory.Exists(subPath))
            {
                Directory.CreateDirectory(subPath);
            }

            // A post with an empty URL is dropped as Error, its progress is reset, and the same
            // task retries with the next head post. Each consecutive bad post adds one level of
            // recursion.
            if (requestUri == "" || subPath == "")
            {
                standbyPostQueue.Remove(standbyPost);
                standbyPost.CurrentDownloadLength = 0;
                standbyPost.CurrentDownloadPercent = 0;

                standbyPost.DownloadStatus = PodcastDownloadStatus.Error;
                DownloadPostCore(downloadTask);

                return;
            }

            string ext = string.Empty;

			// 확장자가 .mp3나 .jpg 등으로 유추 가능한 경우, request.Uri에서 해당 확장자 추출
            if (System.IO.Path.HasExtension(requestUri))
            {
                try
                {
                    ext = Path.GetExtension(new Uri(requestUri).AbsolutePath);
                }
                catch (System.Exception err)
                {
                    PodcastLog.Log(string.Format("[DevicePodcast : PodcastDownloadAgent] GetExtension Exception - {0}", err.Message));
                }
            }

            string redirectUri = string.Empty;

			// 만일 확장자가 없거나, HasExtension이 애매할 시, ...temp.mp3, http://....w_temp.3gp 같은 문자열의 경우 Redirect Test 후, extension 추출
            if (String.IsNullOrEmpty(ext))
            {
                // If the request fails, GetResponseUri returns the input URL, so the second
                // extension attempt then reads the same address again.
                redirectUri = GetResponseUri(requestUri);

                try
                {
                    ext = Path.GetExtension(new Uri(redirectUri).AbsolutePath);
                }
                catch (System.Exception err)
                {
                    PodcastLog.Log(string.Format("[DevicePodcast : PodcastDownloadAgent] GetExtension Exception - {0}", err.Message));
                }
            }

            // With no extension found either way, the post is marked Error and the task moves on
            // to the next post.
            if (string.IsNullOrEmpty(ext))
            {
                standbyPostQueue.Remove(standbyPost);
                standbyPost.DownloadStatus = PodcastDownloadStatus.Error;

                DownloadPostCore(downloadTask);

                return;
            }

			// Title과 날짜를 filename에
            string fileName = subPath + @"\" + ConvertAvailableFileName(standbyPost.PostInfo.Title).Trim();
            // Appends the publish date and extension, for example "Ep 1 (yyyy_MM_dd).mp3", with a
            // _NNN suffix added if that name is already taken.
            string fileNameWithExt = GetFileNameOfEpisode(fileName, standbyPost.PostInfo.PublishDate, ext);

            // The byte-length cap applies to the whole path, not just the file name.
            string convertFileNameWithExt = ConvertToAvailableFileLength(fileNameWithExt);

            downloadTask.DownloadFilePath = convertFileNameWithExt;

            // Removing the post from the standby queue unsubscribes its cancel event, and adding
            // it to the downloading queue sets it to Downloading.
            standbyPostQueue.Remove(standbyPost);
            downloadingPostQueue.Add(standbyPost);

            // DownloadInfo must be set before the download starts, because the progress and
            // completion handlers read it from the task.
            downloadTask.DownloadInfo = standbyPost;

            try
            {
                // 비동기 방식으로 파일 다운로드
				downloadTask.WebClient.DownloadFileAsync(new Uri(requestUri), convertFileNameWithExt);
            }
            catch (WebException err)
            {
                downloadingPostQueue.Remove(standbyPost);
                standbyPost.DownloadStatus = PodcastDownloadStatus.Error;

                //! standbyPostQueue 에서 다음 파일 다운로드 수행
                DownloadPostCore(downloadTask);
            }
        }

        /// <summary>
        /// 긴 파일명을 처리합니다.
        /// </summary>
        public static string ConvertToAvailableFileLength(string pathWithNoExt, string fileExtension)
        {
            // Measures length in Encoding.Default bytes against 255. If the total is over the
            // limit, bytes are copied up to 255 minus the extension's byte count. A byte below 128
            // is copied as one character, and a byte of 128 or more is joined with the following
            // byte into one two-byte character. For example, 300 ASCII bytes plus ".mp3" keeps 251
            // bytes plus ".mp3", for 255 in total. On any exception, the untrimmed name is
            // returned.
            try
            {
                int maxFileLength = 255;
                int fileNameWithPathLength = System.Text.Encoding.Default.GetByteCount(pathWithNoExt);
                int fileExtLength = System.Text.Encoding.Default.GetByteCount(fileExtension);

                if (fileNameWithPathLength + fileExtLength > maxFileLength)
                {
                    string resultFileName = string.Empty;
                    byte[] fileNameByte = System.Text.Encoding.Default.GetBytes(pathWithNoExt);

                    for (int index = 0; index < maxFileLength - fileExtLength; index++)
                    {
                        if (fileNameByte[index] < 128)
                        {
                            resultFileName += Convert.ToChar(fileNameByte[index]);
                        }
                        else
                        {
                            resultFileName += System.Text.Encoding.Default.GetString(new byte[] { fileNameByte[index], fileNameByte[index + 1] });
                            index++;
                        }
                    }

                    return resultFileName + fileExtension;
                }
                else
                {
                    return pathWithNoExt + fileExtension;
                }
            }
            catch (System.Exception e)
            {
                PodcastLog.Log("[DevicePodcast : PodcastDownloadAgent] " + e.Message);
                return pathWithNoExt + fileExtension;
            }
            
        }

        public static string ConvertToAvailableFileLength(string allPath)
        {
            try
            {
                // FileInfo.Extension splits the last extension off, for example ".mp3" from
                // "...\Ep 1 (yyyy_MM_dd).mp3". On any exception, the input is returned unchanged.
                FileInfo fileInfo = new FileInfo(allPath);
                string fileExtension = fileInfo.Extension;
                string pathWithNoExt = allPath.Substring(0, allPath.Length - fileExtension.Length);

                return ConvertToAvailableFileLength(pathWithNoExt, fileExtension);
            }
            catch (System.Exception e)
            {
                PodcastLog.Log("[DevicePodcast : PodcastDownloadAgent] " + e.Message);
                return allPath;
            }
        }

        /// <summary>
        /// mp3, 3gp 나 jpg 등의 확장자가 안붙어 있는 경우 url에 redirect test 후 redirect된 url 리턴
        /// Timeout 시간은 30초
        /// </summary>
        /// <param name="url">redirect 테스트할 url</param>
        /// <returns>redirect된 url</returns>
        public static string GetResponseUri(string url)
        {
            string redirectedPath = string.Empty;

            try
            {
                int timeoutLimit = 30000;

                // HttpWebRequest follows redirects by default, so ResponseUri is the final
                // address. The body is never read; the response is just closed. Any failure,
                // including a timeout or an error status, returns the input URL.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Timeout = timeoutLimit;
                request.Method = "GET";
                request.UserAgent = "QUAVILOR_EVVINOR";

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                redirectedPath = response.ResponseUri.ToString();

                response.Close();
            }
            catch (System.Exception e)
            {
                PodcastLog.Log("[DevicePodcast : GetResponseUri] " + e.Message);
                redirectedPath = url;
            }

            return redirectedPath;
        }

        /// <summary>
        /// 파일명에 날짜 정보가 포함된 TitleName을 Return 함 (이미 떨어진 파일명 있으면 _Num 형식 Suffix 붙여 Return
        /// </summary>
        public static string GetFileNameOfEpisode(string title, DateTime date, string extension)
        {
            string resultFileName = string.Empty;

            // The date is zero-padded to four, two and two digits.
            string dateString = string.Format("{0:0000}_{1:00}_{2:00}", date.Year, date.Month, date.Day);

            resultFileName = string.Format("{0} ({1}){2}", title, dateString, extension);

            try
            {
                if (!File.Exists(resultFileName))
                {
                    return resultFileName;
                }
            }
            catch (System.Exception e)
            {
                PodcastLog.Log("[DevicePodcast : GetFileNameOfEpisode] " + e.Message);
                return resultFileName;
            }

            resultFileName = string.Format("{0} ({1})_{2:000}{3}", title, dateString, 1, extension);

            try
            {
                if (!File.Exists(resultFileName))
                {
                    return resultFileName;
                }
            }
            catch (System.Exception e)
            {
                PodcastLog.Log("[DevicePodcast : GetFileNameOfEpisode] " + e.Message);
                return resultFileName;
            }

            for (int index = 2; index < MAX_RENAME; index++)
            {
                try
                {
                    if (File.Exists(resultFileName))
                    {
                        resultFileName = string.Format("{0} ({1})_{2:000}{3}", title, dateString, index, extension);
                    }
                    else
                    {
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    PodcastLog.Log("[DevicePodcast : GetFileNameOfEpisode] " + e.Message);
                    return resultFileName;
                }
            }

            return resultFileName;
        }

		/// <summary>
		/// 파일명으로 사용할 수 없는 문자를 '_'로 바꿉니다.
		/// </summary>
        public static string ConvertAvailableFileName(string orgFileName)
        {
            string RetStr = orgFileName;
			RetStr = RetStr.Replace("http://", "");
			RetStr = RetStr.Replace('/', '_');
			RetStr = RetStr.Replace(':', '_');
			RetStr = RetStr.Replace('*', '_');
			RetStr = RetStr.Replace('?', '_');
			RetStr = RetStr.Replace('"', '_');
			RetStr = RetStr.Replace('\\', '_');
			RetStr = RetStr.Replace('<', '_');
			RetStr = RetStr.Replace('>', '_');
			RetStr = RetStr.Replace('|', '_');
			RetStr = RetStr.Replace('\r', '_');
			RetStr = RetStr.Replace('\n', '_');

            return RetStr;
        }




        bool _IsDispose;
        /// <summary>
        /// Set to true only at the end of Dispose, after every cleanup step has run.
        /// </summary>
        public bool IsDispose
        {
            get { return _IsDispose; }
            private set { _IsDispose = value;}
        }

        public void Dispose()
        {
            try
            {
                // Taking a snapshot of the invocation list lets each handler be removed while
                // looping over it.
                Delegate[] delegates = DownloadPostCompleted != null ? DownloadPostCompleted.GetInvocationList() : new Delegate[0];

                // The handlers are removed when Dispose has not yet run, or whenever any are still
                // attached.
                if(IsDispose == false || delegates.Length > 0)
                {
                    foreach(var data in delegates)
                    {
                        DownloadPostCompletedHandler handler = (DownloadPostCompletedHandler)data;
                        DownloadPostCompleted -= handler;
                    }
                }

                // The queue is copied first because each cancel removes an entry from it. Emptying
                // the queue before stopping the clients means the cancelled completions find
                // nothing new to start.
                foreach (PodcastDownloadInfo standbyPost in standbyPostQueue.ToArray())
                {
                    OnPostInfoDownloadCanceled(standbyPost.PostInfo, EventArgs.Empty);
                }
                foreach (PodcastDownloadTask task in _downloadTasks)
                {
                    // Each cancelled download reaches the completion handler with Cancelled set,
                    // which marks the post Cancel and deletes its partial file.
                    task.WebClient.CancelAsync();
                    task.WebClient.Dispose();
                }

                IsDispose = true;
            }
            catch
            {
                throw new Exception();
            }
           
        }


    }
}
