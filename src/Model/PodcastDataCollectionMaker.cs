using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast.Model
{
    public class PodcastDataCollectionMaker
    {
        public List<ItemPodcast> ListPodcast { get; set; }
        public string DeviceName { get; set; }
        public int DeviceIndex { get; set; }
        public PodcastDataCollectionMaker(string deviceName, int nDeviceIndex)
        {
            ListPodcast = new List<ItemPodcast>();
            DeviceName = deviceName;
            DeviceIndex = nDeviceIndex;
        }

        /// <summary>
        /// Builds tab-separated text: a header row of column names, then each channel row followed
        /// by its episode rows, each ending in CRLF.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stb = new StringBuilder();
            foreach (ItemColumn clmn in ItemPodcast.Columns)
            {
                stb.Append(clmn.ColumnName);
                stb.Append("\t");
            }
            stb.Append("\r\n");

            foreach (ItemPodcast item in ListPodcast)
            {
                stb.Append(item.ToString());
                stb.Append("\r\n");

                foreach(ItemPodcast child in item.Children)
                {
                    stb.Append(child.ToString());
                    stb.Append("\r\n");
                }
            }
            return stb.ToString();
        }
        /// <summary>
        /// Groups episodes under their channel by parent ID, so episode.Parent must not be null.
        /// The first episode of a channel adds a new channel item built from that parent, and later
        /// episodes with the same ID join it.
        /// </summary>
        public void Add(ItemPodcast episode)
        {
            ItemPodcast channel = episode.Parent;
            foreach (ItemPodcast podChannel in ListPodcast)
            {
                if (channel.ID.Equals(podChannel.ID))
                {
                    podChannel.AddEpisodeItem(episode);
                    return;
                }
            }
            ItemPodcast newChannel = new ItemPodcast(channel);
            newChannel.AddEpisodeItem(episode);
            ListPodcast.Add(newChannel);
        }

        public int Count { get { return this.ListPodcast.Count; } }

        /// <summary>
        /// Returns null rather than an empty collection when no episodes were added, so callers
        /// must check for null.
        /// </summary>
        public PodcastDataCollection GetPodcastDataCollection(DeviceOp.DeviceOperatorBase deviceOp)
        {
            if (this.Count == 0)
            {
                return null;
            }
            PodcastDataCollection dataCollection = new PodcastDataCollection();
            dataCollection.DropSource = Interface.Util.DragFromType.FromDevice;
            dataCollection.SourceDeviceIndex = this.DeviceIndex;
            foreach (ItemPodcast channel in this.ListPodcast)
            {
                PodcastData podData = channel.GetPodcastData(this.DeviceName);
                podData.ConnectionInfoIndex = deviceOp.GetConnectionIndex(channel.StorageType);
                dataCollection.Add(podData);
            }
            return dataCollection;
        }

        /// <summary>
        /// Returns null if targetRoot does not exist. Otherwise each immediate subfolder becomes
        /// one PodcastData, even if it holds no files. SourceDeviceIndex keeps its default of 0.
        /// </summary>
        public static PodcastDataCollection MakePodcastDataCollectionFromPC(string targetRoot)
        {
            DirectoryInfo folder = new DirectoryInfo(targetRoot);
            if (!folder.Exists)
            {
                return null;
            }
            DirectoryInfo[] subDirs = folder.GetDirectories();
            PodcastDataCollection dataCollection = new PodcastDataCollection();
            dataCollection.DropSource = Interface.Util.DragFromType.FromDevice;
            foreach (DirectoryInfo subDir in subDirs)
            {
                List<string> paths = new List<string>();
                PodcastData data = new PodcastData();

                //xml
                FileInfo[] files = subDir.GetFiles();
                foreach (FileInfo file in files)
                {
                    // Files are sorted by extension ending. If a folder holds several xml or jpg
                    // files, the last one enumerated wins. Every other file, whatever its type,
                    // counts as media.
                    if (file.Extension.ToLower().EndsWith("xml"))
                    {
                        data.ChannelXMLPath = file.FullName;
                    }
                    else if (file.Extension.ToLower().EndsWith("jpg"))
                    {
                        data.ChannelImagePath = file.FullName;
                    }
                    else
                    {
                        paths.Add(file.FullName);
                    }
                }
                //media array
                data.PostMediaPaths = paths.ToArray();
                dataCollection.Add(data);
            }

            return dataCollection;
        }
    }
}
