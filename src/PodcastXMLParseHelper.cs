/*
 * Reads a channel XML string into an ItemPodcast tree, and deletes episode entries from a channel
 * XML file. The root element must be named channel, with child elements for its fields and one
 * Post element per episode. Missing elements read as empty text, and unreadable dates become
 * DateTime.MinValue. The channel and each episode take their IDs from the caller's LUID counter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast
{
    /// <summary>
    /// Reads and edits the channel XML that PodcastXmlParserHelper writes on the device.
    /// </summary>
    public static class PodcastXMLParseHelper
    {
        /// <summary>
        /// The channel with its episodes, each item a new ID from LUID; null when the text is not a channel XML.
        /// </summary>
        public static ItemPodcast ParseItemPodcast(string xml, ref int LUID)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                // Text that is not well-formed XML gives null rather than an exception.
                return null;
            }

            // doc["channel"] finds only a root element named exactly channel.
            XmlElement chElem = doc["channel"];
            if (chElem == null)
            {
                return null;
            }

            ItemPodcast channel = new ItemPodcast(false);
            // LUID advances once for the channel and once per episode: starting at 10 with two
            // posts, the IDs are 10, 11 and 12, and LUID ends at 13.
            channel.ID = LUID++;
            channel.PodcastName = GetText(chElem, "Title");
            channel.PodcastUrl = GetText(chElem, "ChannelURL");
            channel.PodcastDescription = GetText(chElem, "Description");
            channel.PodcastCategory = GetText(chElem, "Category");
            channel.PodcastReleaseDate = GetDate(chElem, "LastBuildDate");
            string imgPath = GetText(chElem, "imgPath");
            // A non-empty imgPath wins over ImageURL.
            channel.ImageURL = imgPath.Length > 0 ? imgPath : GetText(chElem, "ImageURL");

            // Only direct Post children of channel are read.
            foreach (XmlElement post in chElem.SelectNodes("Post"))
            {
                ItemPodcast episode = new ItemPodcast(true);
                episode.ID = LUID++;
                episode.PodcastName = GetText(post, "Title");
                episode.PodcastUrl = GetText(post, "Url");
                episode.PodcastGuid = GetText(post, "Guid");
                episode.PodcastDescription = GetText(post, "Description");
                // Episodes take the channel's category.
                episode.PodcastCategory = channel.PodcastCategory;
                episode.PodcastReleaseDate = GetDate(post, "PublishDate");
                // Any Type text containing "video" in any case, e.g. "Video/MP4", gives Video.
                // Everything else, including a missing Type, gives Audio.
                episode.PodcastClass = GetText(post, "Type").ToLower().Contains("video") ? PodcastClass.Video : PodcastClass.Audio;
                episode.MediaFileName = GetText(post, "FilePath");
                channel.AddEpisodeItem(episode);
            }

            return channel;
        }

        /// <summary>
        /// Removes the episode's Post from the channel XML at path and saves it.
        /// </summary>
        public static void DeleteEpisodeXML(string path, ItemPodcast episode)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement chElem = doc["channel"];

            List<XmlElement> posts = new List<XmlElement>();
            foreach (XmlElement post in chElem.SelectNodes("Post"))
            {
                // With a Guid the match is by Guid alone; without one, both Url and Title must
                // match. Every matching Post is removed, duplicates included.
                bool same = episode.PodcastGuid.Length > 0
                    ? GetText(post, "Guid") == episode.PodcastGuid
                    : GetText(post, "Url") == episode.PodcastUrl && GetText(post, "Title") == episode.PodcastName;
                if (same)
                {
                    posts.Add(post);
                }
            }
            // Removal waits until the scan ends, so the node list is not changed while it is
            // enumerated.
            foreach (XmlElement post in posts)
            {
                chElem.RemoveChild(post);
            }
            // The file is saved even when nothing matched.
            doc.Save(path);
        }

        private static string GetText(XmlElement parent, string name)
        {
            XmlElement node = parent[name];
            return node == null ? string.Empty : node.InnerText;
        }

        // The writer stores DateTime.ToString() of the PC that wrote the file.
        private static DateTime GetDate(XmlElement parent, string name)
        {
            string text = GetText(parent, name);
            DateTime date;
            // The current culture is tried first, then the invariant one. Text that neither
            // accepts, such as an empty string from a missing element, gives DateTime.MinValue.
            if (DateTime.TryParse(text, out date)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return DateTime.MinValue;
        }
    }
}
