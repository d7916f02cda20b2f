/*
 * Presents one channel or episode to the property dialogs. Each value is read from the ItemPodcast
 * on every get, so the dialog shows the item's state at that moment.
 */
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The fields of one channel or one episode for the property dialogs.
    /// </summary>
    public class PropertyVM
    {
        private ItemPodcast _item;

        public PropertyVM(ItemPodcast item)
        {
            this._item = item;
        }

        public bool IsAudioType => this._item.PodcastClass == PodcastClass.Audio;

        public string Name => this._item.PodcastName;

        public string ChannelName => this._item.Episode ? this._item.Parent.PodcastName : this._item.PodcastName;

        public string ClassName => this._item.PodcastClass;

        public string Category => this._item.PodcastCategory;

        public int EpisodeCount => this._item.Children.Count;

        public string Length => PopupFormat.Duration(this._item.PodcastPlayDuration);

        public string Size => PopupFormat.Size(this._item.PodcastFileSize);

        /// <summary>
        /// A missing date shows as 0001-01-01, which is DateTime.MinValue in this format.
        /// </summary>
        public string ReleaseDate => this._item.PodcastReleaseDate.ToString("yyyy-MM-dd");

        /// <summary>
        /// Uses the Metadata file path when there is one; otherwise the MediaFileName read from the
        /// channel XML.
        /// </summary>
        public string FilePath => this._item.Metadata != null ? this._item.Metadata.FilePath : this._item.MediaFileName;

        public string Url => this._item.PodcastUrl;

        public string Description => this._item.PodcastDescription;
    }
}
