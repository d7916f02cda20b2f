/*
 * Passes a WebClient's download progress and completion on to this task's own events, so a handler
 * can read DownloadFilePath and DownloadInfo from the sender. Subscribers attach to the task, not
 * the client, so RestoreTask can swap in a new WebClient without them subscribing again. The
 * constructor calls RestoreTask once, and it can be called again to reuse the task for another
 * download.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Evvinor.Plugin.DevicePodcast
{
    /// <summary>
    /// One WebClient of PodcastDownloadAgent; its events are raised again with this task as sender.
    /// </summary>
    public class PodcastDownloadTask
    {
        /// <summary>
        /// Only RestoreTask replaces this client, so a reference read from here points to a
        /// disposed client after the next RestoreTask call.
        /// </summary>
        public WebClient WebClient { get; private set; }
        public string DownloadFilePath { get; set; }
        public PodcastDownloadInfo DownloadInfo { get; set; }

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event AsyncCompletedEventHandler DownloadFileCompleted;

        public PodcastDownloadTask()
        {
            RestoreTask();
        }

        /// <summary>
        /// Readies the task for the next post with a fresh WebClient.
        /// </summary>
        public void RestoreTask()
        {
            if (this.WebClient != null)
            {
                // Detaching before Dispose stops the old client from raising events through this
                // task once it is replaced.
                this.WebClient.DownloadProgressChanged -= OnWebClientDownloadProgressChanged;
                this.WebClient.DownloadFileCompleted -= OnWebClientDownloadFileCompleted;
                this.WebClient.Dispose();
            }
            this.WebClient = new WebClient();
            this.WebClient.DownloadProgressChanged += OnWebClientDownloadProgressChanged;
            this.WebClient.DownloadFileCompleted += OnWebClientDownloadFileCompleted;
        }

        private void OnWebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // With no subscribers the event is null, and invoking it would throw.
            if (this.DownloadProgressChanged != null)
            {
                this.DownloadProgressChanged(this, e);
            }
        }

        private void OnWebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (this.DownloadFileCompleted != null)
            {
                this.DownloadFileCompleted(this, e);
            }
        }
    }
}
