/*
 * The class names stored in PodcastClass; the parser picks one per episode.
 */
namespace Evvinor.Plugin.DevicePodcast.Model
{
    public static class PodcastClass
    {
        public const string Audio = "Audio";
        public const string Video = "Video";
    }
}
