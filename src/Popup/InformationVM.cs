/*
 * Exposes one ItemPodcast's name, URL, description and channel name to InformationDlg. An
 * episode's channel name comes from its Parent, and a channel's is its own name.
 */
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The description of one channel or one episode.
    /// </summary>
    public class InformationVM
    {
        private ItemPodcast _item;

        public InformationVM(ItemPodcast item)
        {
            this._item = item;
        }

        public string Name => this._item.PodcastName;

        public string ChannelName => this._item.Episode ? this._item.Parent.PodcastName : this._item.PodcastName;

        public string Url => this._item.PodcastUrl;

        public string Description => this._item.PodcastDescription;
    }
}
