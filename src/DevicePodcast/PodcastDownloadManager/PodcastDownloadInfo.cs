/*
 * Holds the state of one episode download (the episode, the bytes and percent received, and its
 * status), along with delegate types for completion and cancellation notices.
 */
using System;

namespace Evvinor.Plugin.DevicePodcast
{
    public enum PodcastDownloadStatus
    {
        StandBy,
        Downloading,
        Success,
        Error,
        Cancel
    }

    public delegate void DownloadPostCompletedHandler(object sender, PodcastDownloadInfo info);

    public delegate void DownloadCancelHandler(object sender, EventArgs e);

    public class PodcastDownloadInfo
    {
        public PodcastEpisodeItem PostInfo { get; set; }
        public long CurrentDownloadLength { get; set; }
        public int CurrentDownloadPercent { get; set; }
        public PodcastDownloadStatus DownloadStatus { get; set; }
    }
}
