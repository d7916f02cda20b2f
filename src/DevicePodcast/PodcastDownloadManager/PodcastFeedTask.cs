/*
 * Carries one feed fetch's outcome, channel data and URL. CallCompleted raises Completed with this
 * task as both sender and argument.
 */
using System;

namespace Evvinor.Plugin.DevicePodcast
{
    public class PodcastFeedTask
    {
        public UpdateResult IsSuccess { get; set; }
        public PodcastChannelInfo ChannelInfo { get; set; }
        public String Url { get; set; }
        public event FeedComplete Completed;

        public void CallCompleted()
        {
            if (this.Completed != null)
            {
                Completed(this, this);
            }
        }
    }
}
