/*
 * Totals for a selection of episodes: their count, summed seconds and summed bytes, formatted by
 * PopupFormat. An episode without metadata adds 0 to both sums.
 */
using System.Collections.Generic;
using System.Linq;
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The totals of several selected episodes.
    /// </summary>
    public class MultiSelectedEpisodeVM
    {
        private List<ItemPodcast> _items;

        public MultiSelectedEpisodeVM(List<ItemPodcast> items)
        {
            this._items = items;
        }

        public int EpisodeCount => this._items.Count;

        public string Length => PopupFormat.Duration(this._items.Sum(e => e.PodcastPlayDuration));

        public string Size => PopupFormat.Size(this._items.Sum(e => e.PodcastFileSize));
    }
}
