// Stand-in for the Evvinor host (Evvinor.Plugin.Podcaster.ViewModel): the Podcaster plug-in's notice that a channel was sent to a device.
using Evvinor.Interface.Multimedia.Podcast;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public static class PodcasterMainVM
    {
        public static event CallDevicePodcast CallDevicePodcastCompleted;
    }
}
