// Stand-in for the Evvinor host (Evvinor.Interface.Multimedia.Podcast): what the Podcaster plug-in sends to a device plug-in.
using System.Collections.Generic;
using Evvinor.Interface.Device;

namespace Evvinor.Interface.Multimedia.Podcast
{
    public delegate void CallDevicePodcast(bool isSended, string deviceName);

    public class SendPodcastChannel
    {
        public string FeedUri { get; set; }
        public bool IsSubscription { get; set; }
        public bool IsEpisodeDownload { get; set; }
        public List<SendPodcastEpisode> Episodes { get; set; }
        public IDeviceConnectionInfo DeviceConnectionInfo { get; set; }
    }

    public class SendPodcastEpisode
    {
        public string Title { get; set; }
    }
}
