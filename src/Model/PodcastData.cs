/*
 * Serializable paths of one channel, as ItemPodcast.GetPodcastData fills them for copying.
 */
using System;

namespace Evvinor.Plugin.DevicePodcast.Model
{
    [Serializable()]
    public class PodcastData
    {
        public string ChannelXMLPath { get; set; }
        public string ChannelImagePath { get; set; }
        public string[] PostMediaPaths { get; set; }
        public int ConnectionInfoIndex { get; set; }
    }
}
