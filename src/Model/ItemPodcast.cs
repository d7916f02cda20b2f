/*
 * Models a podcast channel and its episodes as a two-level tree for the grid. An episode with a
 * Parent takes its storage type and XML path from that channel. A channel's duration and file size
 * are sums over its Children, so a row built by ArrayValue reflects the episodes attached at that
 * moment. ArrayValue must stay in the order of Columns, because the comparer uses one index for
 * both. Local paths for a device are built from the channel XML's folder under the device
 * operator's local root for the channel's storage type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evvinor.Interface.Multimedia.Metadata;

namespace Evvinor.Plugin.DevicePodcast.Model
{
    /// <summary>
    /// A podcast channel (Episode == false) or one of its episodes, as the grid shows it.
    /// </summary>
    public class ItemPodcast : ItemBase
    {
        /// <summary>
        /// Order matters: each entry's index is the position of its value in ArrayValue, and
        /// ItemPodcastComparer finds a column by name here to pick that position. A new column
        /// needs its value added at the same place in ArrayValue.
        /// </summary>
        public static List<ItemColumn> Columns = new List<ItemColumn>
        {
            new ItemColumn("ID", typeof(int)),
            new ItemColumn("PodcastEpisode", typeof(bool)),
            new ItemColumn("PodcastName", typeof(string)),
            new ItemColumn("PodcastClass", typeof(string)),
            new ItemColumn("PodcastPlayDuration", typeof(long)),
            new ItemColumn("PodcastReleaseDate", typeof(DateTime)),
            new ItemColumn("PodcastDescription", typeof(string)),
            new ItemColumn("PodcastCategory", typeof(string)),
            new ItemColumn("PodcastFileSize", typeof(long)),
            new ItemColumn("LinkError", typeof(bool)),
            new ItemColumn("PlayState", typeof(string)),
        };

        private string _xmlFilePath = string.Empty;
        /// <summary>
        /// Read only for a channel, or for an episode that has no Parent; the default is the first
        /// member, All.
        /// </summary>
        private EStorageType _storageType;

        public ItemPodcast(bool episode)
        {
            this.Episode = episode;
            this.Children = new List<ItemPodcast>();
        }

        /// <summary>
        /// A copy of the channel without its episodes.
        /// </summary>
        public ItemPodcast(ItemPodcast channel)
            : this(false)
        {
            // Copies the channel fields one by one. Children stays empty, and PodcastGuid,
            // MediaFileName, Metadata, PlayState, IsExpanded, LinkError and Parent are not copied.
            this.ID = channel.ID;
            this.StorageType = channel.StorageType;
            this.PodcastName = channel.PodcastName;
            this.PodcastClass = channel.PodcastClass;
            this.PodcastUrl = channel.PodcastUrl;
            this.PodcastDescription = channel.PodcastDescription;
            this.PodcastCategory = channel.PodcastCategory;
            this.PodcastReleaseDate = channel.PodcastReleaseDate;
            this.ImageURL = channel.ImageURL;
            this.XMLFilePath = channel.XMLFilePath;
        }

        public bool Episode { get; private set; }
        public ItemPodcast Parent { get; set; }
        public List<ItemPodcast> Children { get; private set; }
        public PlayStatus PlayState { get; set; }
        public bool IsExpanded { get; set; }
        public bool LinkError { get; set; }

        public string PodcastName { get; set; } = string.Empty;
        public string PodcastClass { get; set; } = string.Empty;
        public string PodcastUrl { get; set; } = string.Empty;
        public string PodcastDescription { get; set; } = string.Empty;
        public string PodcastCategory { get; set; } = string.Empty;
        public string PodcastGuid { get; set; } = string.Empty;
        public DateTime PodcastReleaseDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// An http address, or the image file beside the channel XML.
        /// </summary>
        public string ImageURL { get; set; } = string.Empty;

        /// <summary>
        /// The episode's media file name in the channel folder.
        /// </summary>
        public string MediaFileName { get; set; } = string.Empty;

        public MetadataBase Metadata { get; set; }

        // An episode lives in its channel's storage and XML.
        public EStorageType StorageType
        {
            // An episode with a null Parent falls back to its own field, which stays All unless
            // set.
            get { return (this.Episode && this.Parent != null) ? this.Parent.StorageType : this._storageType; }
            set { this._storageType = value; }
        }

        public string XMLFilePath
        {
            get { return (this.Episode && this.Parent != null) ? this.Parent.XMLFilePath : this._xmlFilePath; }
            set { this._xmlFilePath = value; }
        }

        /// <summary>
        /// Seconds: the episode's media length, or the sum of a channel's episodes.
        /// </summary>
        public long PodcastPlayDuration
        {
            get
            {
                if (!this.Episode)
                {
                    // A channel with no episodes gives 0; episodes of 600 and 1200 seconds give
                    // 1800.
                    return this.Children.Sum(episode => episode.PodcastPlayDuration);
                }
                // An episode with no Metadata, or with metadata that is neither audio nor video,
                // counts as 0 seconds.
                if (this.Metadata is AudioMetadata)
                {
                    return ((AudioMetadata)this.Metadata).Duration;
                }
                if (this.Metadata is VideoMetadata)
                {
                    return ((VideoMetadata)this.Metadata).Duration;
                }
                return 0;
            }
        }

        public long PodcastFileSize
        {
            get
            {
                if (!this.Episode)
                {
                    return this.Children.Sum(episode => episode.PodcastFileSize);
                }
                // Missing metadata counts as 0 bytes, so a channel's size sums only the episodes
                // that have metadata.
                return this.Metadata == null ? 0 : this.Metadata.FileSize;
            }
        }

        /// <summary>
        /// The row of ItemsTable, in Columns order.
        /// </summary>
        public object[] ArrayValue
        {
            get
            {
                // Duration and size are recomputed on every call, so a channel row re-sums its
                // Children each time. PlayState is stored as its name, such as "Stop".
                return new object[]
                {
                    this.ID, this.Episode, this.PodcastName, this.PodcastClass, this.PodcastPlayDuration,
                    this.PodcastReleaseDate, this.PodcastDescription, this.PodcastCategory, this.PodcastFileSize,
                    this.LinkError, this.PlayState.ToString()
                };
            }
        }

        public override string ToString()
        {
            // The row values joined with tabs, e.g. "3\tTrue\tName\t..." for an episode with ID 3.
            return string.Join("\t", this.ArrayValue);
        }

        public void AddEpisodeItem(ItemPodcast episode)
        {
            // An episode keeps its own channel when it is grouped under a copy (PodcastDataCollectionMaker).
            if (episode.Parent == null)
            {
                // Because StorageType and XMLFilePath resolve through Parent, an episode grouped
                // under a copy keeps resolving them through its original channel.
                episode.Parent = this;
            }
            this.Children.Add(episode);
        }

        public bool Contains(string text)
        {
            // Case-insensitive match in the current culture on name or description. An empty text
            // matches every item, since IndexOf of an empty string returns 0. A channel also
            // matches when any of its episodes does.
            if (this.PodcastName.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0
                || this.PodcastDescription.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return true;
            }
            return this.Children.Any(episode => episode.Contains(text));
        }

        public void SortEpisode(string column, bool asc)
        {
            // Sorts only this item's Children in place, using the comparer below.
            this.Children.Sort(new ItemPodcastComparer(column, asc));
        }

        public PodcastData GetPodcastData(string deviceName)
        {
            PodcastData data = new PodcastData();
            data.ChannelXMLPath = this.XMLFilePath;
            // The loaders turn an empty image name into the channel folder.
            if (!this.ImageURL.Contains("://") && this.ImageURL != PathStringHelper.GetParent(this.XMLFilePath))
            {
                // An ImageURL containing "://", or equal to the channel XML's parent folder,
                // leaves ChannelImagePath null.
                data.ChannelImagePath = this.ImageURL;
            }
            // Episodes without Metadata give no path, so this array can be shorter than Children.
            data.PostMediaPaths = this.Children.Where(episode => episode.Metadata != null)
                                               .Select(episode => episode.Metadata.FilePath).ToArray();
            return data;
        }

        /// <summary>
        /// The PC copy of the channel XML that the MTP and Modem operators keep.
        /// </summary>
        public string GetLocalXMLPath(string deviceName)
        {
            return PathStringHelper.AppendPath(this.GetLocalChannelFolder(deviceName), PathStringHelper.GetPathName(this.XMLFilePath));
        }

        public string GetLocalMediaPath(string deviceName)
        {
            // With no media file name the result is an empty string, not the channel folder.
            if (string.IsNullOrEmpty(this.MediaFileName))
            {
                return string.Empty;
            }
            return PathStringHelper.AppendPath(this.GetLocalChannelFolder(deviceName), this.MediaFileName);
        }

        private string GetLocalChannelFolder(string deviceName)
        {
            // The local folder reuses the name of the folder that holds the channel XML on the
            // device. It is placed under the root that DeviceOperatorBase.GetLocalRootPath gives
            // for this device and the channel's storage type.
            string channelFolder = PathStringHelper.GetPathName(PathStringHelper.GetParent(this.XMLFilePath));
            return PathStringHelper.AppendPath(DeviceOp.DeviceOperatorBase.GetLocalRootPath(deviceName, this.StorageType), channelFolder);
        }

        /// <summary>
        /// Compares the value of the column named (one of Columns); ties by name.
        /// </summary>
        public class ItemPodcastComparer : IComparer<ItemPodcast>
        {
            private readonly int _columnIndex;
            private readonly bool _asc;

            public ItemPodcastComparer(string column, bool asc)
            {
                // An unknown column name gives -1, and Compare then orders by name alone.
                this._columnIndex = Columns.FindIndex(c => c.ColumnName == column);
                this._asc = asc;
            }

            public int Compare(ItemPodcast x, ItemPodcast y)
            {
                int result = 0;
                if (this._columnIndex >= 0)
                {
                    // Comparer.Default compares the two boxed values of the column. Descending
                    // order negates the result.
                    result = Comparer.Default.Compare(x.ArrayValue[this._columnIndex], y.ArrayValue[this._columnIndex]);
                    if (!this._asc)
                    {
                        result = -result;
                    }
                }
                // Ties and unknown columns fall back to PodcastName ascending in the current
                // culture, even when asc is false.
                if (result == 0)
                {
                    result = string.Compare(x.PodcastName, y.PodcastName, StringComparison.CurrentCulture);
                }
                return result;
            }
        }
    }
}
