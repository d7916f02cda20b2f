/*
 * Holds plain data for a podcast channel and its episodes. The channel's LastBuildDate can be
 * recomputed from the latest episode publish date, and an episode can raise a cancellation event
 * so that whatever is downloading it can react.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast
{
    public class PodcastChannelInfo
    {
        public string ChannelURL { get; set; }
        public String Title { get; set; }
        public String SubTitle { get; set; }
        public String Description { get; set; }
        public String Author { get; set; }
        public String Summary { get; set; }
        public String Link { get; set; }
        public String Guid { get; set; }
        public DateTime LastBuildDate { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public String WebMaster { get; set; }
        public String ImageUrl { get; set; }
        public String ImagePath { get; set; }
        public String Category { get; set; }
        
        /// <summary>
        /// Public field rather than a property. It must be assigned before UpdateLastBuildDate is
        /// called, since that method enumerates it.
        /// </summary>
        public ObservableCollection<PodcastEpisodeItem> episodeItems;

        /// <summary>
        /// Sets LastBuildDate to the latest PublishDate among the episodes. For example, episodes
        /// from May 1 and May 9 give May 9. With no episodes it stays DateTime.MinValue.
        /// </summary>
        public void UpdateLastBuildDate()
        {
            LastBuildDate = DateTime.MinValue;
            foreach (PodcastEpisodeItem item in this.episodeItems)
            {
                if (LastBuildDate < item.PublishDate)
                {
                    LastBuildDate = item.PublishDate;
                }
            }
        }
    }

    public class PodcastEpisodeItem
    {
        public String Title { get; set; }
        public String SubTitle { get; set; }
        public String ChannelTitle { get; set; }
        public String Description { get; set; }
        public String Author { get; set; }
        public String Summary { get; set; }
        public String Link { get; set; }
        public String Guid { get; set; }
        public DateTime PublishDate { get; set; }
        public String Rating { get; set; }
        public String Duration { get; set; }
        public String Url { get; set; }
        public String Length { get; set; }
        public String Type { get; set; }
        public String FilePath { get; set; }
        public String DetailMediaTypeString { get; set; }
        public String DRMProperty { get; set; }
        public String BitRate { get; set; }
        public String SamplingRate { get; set; }
        public String AudioCodec { get; set; }
        public String VideoCodec { get; set; }

        public event DownloadCancelHandler DownloadCanceled;

        /// <summary>
        /// Raises DownloadCanceled with this episode as sender; it does nothing when there are no
        /// subscribers.
        /// </summary>
        public void CancelDownload()
        {
            DownloadCanceled?.Invoke(this, EventArgs.Empty);
        }
    }
}
