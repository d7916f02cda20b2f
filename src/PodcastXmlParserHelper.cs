/*
 * Keeps a per-channel XML description file in step with the podcast episodes sent to a device. The
 * device helper looks for the channel's existing XML file. If one is found and parses, the channel
 * fields and posts are merged into it; otherwise a new file is written under the default podcast
 * folder. WriteChannelXML and WritePostXML build the channel and post elements in throwaway
 * documents, which are then imported into the target document. Each public call returns a list
 * holding at most one path, and that list is empty on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Device;
using Evvinor.Interface.Multimedia;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using Evvinor.Interface.Util;
using Evvinor.Interface.Multimedia.Podcast;

namespace Evvinor.Plugin.DevicePodcast
{
    public class PodcastXmlParserHelper
    {
        private DevicePodcastVM devicePodcastVM;

        public PodcastXmlParserHelper(DevicePodcastVM vm)
        {
            this.devicePodcastVM = vm;
        }

        /// <summary>
        /// Any load failure, including a missing or malformed file, returns false, which sends the
        /// caller down the create path instead of the merge path.
        /// </summary>
        private bool ChannelXmlValidCheck(string xmlPath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public List<string> GetPodcastXmlFileList(PodcastChannelInfo channelInfo, PodcastEpisodeItem episode)
        {
            IDeviceConnectionInfo conInfo = null;
            // Uses the first connection that can be browsed; if there is none, a null connection
            // is passed on.
            foreach (IDeviceConnectionInfo conn in devicePodcastVM.Plugin.DeviceHelper.Device.DeviceConnectionList)
            {
                if (conn.CanBeBrowsed)
                {
                    conInfo = conn;
                    break;
                }
            }
            return GetPodcastXmlFileList(channelInfo, episode, conInfo);
        }

        public List<string> GetPodcastXmlFileList(PodcastChannelInfo channelInfo, PodcastEpisodeItem episode, IDeviceConnectionInfo conInfo)
        {
            List<string> xmlFileList = new List<string>();
            //Find remote storage xml info..
            try
            {
                // This lookup names the file after the episode's ChannelTitle, while a newly
                // created file is named after channelInfo.Title.
                string folderName = PodcastDownloadAgent.ConvertAvailableFileName(episode.ChannelTitle);
                string channelXmlFilePath = devicePodcastVM.Plugin.DeviceHelper.IsExistFileInDevice(conInfo, EContentsType.ECT_PODCAST, folderName + ".xml", true, true);
                if (!string.IsNullOrEmpty(channelXmlFilePath) && ChannelXmlValidCheck(channelXmlFilePath))
                {
                    //Exist Filter.
                    string mergedPath = GetPodcastXmlMergeFile(channelXmlFilePath, channelInfo, episode);
                    if (mergedPath != null)
                    {
                        xmlFileList.Add(mergedPath);
                    }
                }
                else
                {
                    string createdPath = GetPodcastXmlCreateFile(channelInfo, episode);
                    if (createdPath != null)
                    {
                        xmlFileList.Add(createdPath);
                    }
                }
                return xmlFileList;
            }
            catch (Exception e)
            {
                // Because the path is added only as the last step, any exception leaves the
                // returned list empty.
                PodcastLog.Log("[DevicePodcast : GetPodcastXmlFileList] " + e.Message);
                return xmlFileList;
            }
        }

        public List<string> GetPodcastXmlFileList(PodcastChannelInfo channelInfo, List<PodcastEpisodeItem> episodes, IDeviceConnectionInfo conInfo)
        {
            List<string> xmlFileList = new List<string>();
            //First, Find remote storage xml info..
            try
            {
                // The list overload names the file after channelInfo.Title for both the lookup and
                // the creation.
                string folderName = PodcastDownloadAgent.ConvertAvailableFileName(channelInfo.Title);
                string channelXmlFilePath = devicePodcastVM.Plugin.DeviceHelper.IsExistFileInDevice(conInfo, EContentsType.ECT_PODCAST, folderName + ".xml", true, true);
                if (!string.IsNullOrEmpty(channelXmlFilePath) && ChannelXmlValidCheck(channelXmlFilePath))
                {
                    //Exist Filter.
                    string mergedPath = GetPodcastXmlMergeFile(channelXmlFilePath, channelInfo, episodes);
                    if (mergedPath != null)
                    {
                        xmlFileList.Add(mergedPath);
                    }
                }
                else
                {
                    string createdPath = GetPodcastXmlCreateFile(channelInfo, episodes);
                    if (createdPath != null)
                    {
                        xmlFileList.Add(createdPath);
                    }
                }
                return xmlFileList;
            }
            catch (Exception e)
            {
                PodcastLog.Log("[DevicePodcast : GetPodcastXmlFileList] " + e.Message);
                return xmlFileList;
            } 
        }

        private string GetPodcastXmlMergeFile(string xmlPath, PodcastChannelInfo channelInfo, PodcastEpisodeItem postInfo)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);

            // The root element must be named channel; if it is not, chElem is null and the
            // resulting exception is caught and logged by the caller.
            XmlElement chElem = doc["channel"];
            XmlElement chNew = WriteChannelXML(channelInfo);
            Dictionary<string, XmlNode> postGuidList = new Dictionary<string, XmlNode>();

            foreach (XmlNode node in chElem.ChildNodes)
            {
                if (node.Name == "Post")
                {
                    XmlNode guidNode = node["Guid"];
                    if (guidNode == null) continue;
                    // Only the first Post for each Guid is indexed; later duplicates in the file
                    // are skipped and never updated.
                    if (!postGuidList.Keys.Contains(node["Guid"].InnerText))
                    {
                        postGuidList.Add(node["Guid"].InnerText, node);
                    }
                    continue;
                }
                // Existing channel fields take the new text only when the fresh channel element
                // has a child of the same name; fields found only in the file stay as they are,
                // and new fields are not added.
                if (chNew[node.Name] != null)
                {
                    node.InnerText = chNew[node.Name].InnerText;
                }
            }

            XmlElement postNew = WritePostXML(postInfo);
            // An existing post with the same Guid is updated in place for the children both share;
            // otherwise the new Post is appended under the document's last child, the channel
            // root.
            if (postGuidList.Count > 0 && postGuidList.ContainsKey(postInfo.Guid))
            {
                foreach (XmlNode node in postGuidList[postInfo.Guid].ChildNodes)
                {
                    XmlNode newNode = postNew[node.Name];
                    if (newNode == null) continue;
                    node.InnerText = newNode.InnerText;
                }
            }
            else
            {
                doc.LastChild.AppendChild(doc.ImportNode(postNew, true));
            }
            // The file is written back to the path it was loaded from, and that same path is
            // returned.
            doc.Save(xmlPath);

            return xmlPath;
        }

        private string GetPodcastXmlCreateFile(PodcastChannelInfo channelInfo, PodcastEpisodeItem postInfo)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement chNew = WriteChannelXML(channelInfo);
            doc.AppendChild(doc.ImportNode(chNew, true));

            XmlElement postNew = WritePostXML(postInfo);
            doc.LastChild.AppendChild(doc.ImportNode(postNew, true));

            string folderName = PodcastDownloadAgent.ConvertAvailableFileName(channelInfo.Title);
            // The new file is placed at DefaultPodcastFolder\<name>\<name>.xml, and the folder is
            // created first if it is missing.
            string xmlPath = devicePodcastVM.Plugin.PluginHost.EnvironVar.DefaultPodcastFolder.TrimEnd('\\') + "\\" + folderName + "\\" + folderName + ".xml";
            if (!Directory.Exists(Path.GetDirectoryName(xmlPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
            }
            doc.Save(xmlPath);
            return xmlPath;
        }

        private string GetPodcastXmlMergeFile(string xmlPath, PodcastChannelInfo channelInfo, List<PodcastEpisodeItem> postInfos)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);

            XmlElement chElem = doc["channel"];
            XmlElement chNew = WriteChannelXML(channelInfo);
            Dictionary<string, XmlNode> postGuidList = new Dictionary<string, XmlNode>();
            foreach (XmlNode node in chElem.ChildNodes)
            {
                if (node.Name == "Post")
                {
                    XmlNode guidNode = node["Guid"];
                    if (guidNode == null) continue;
                    if (!postGuidList.Keys.Contains(node["Guid"].InnerText))
                    {
                        postGuidList.Add(node["Guid"].InnerText, node);
                    }
                    continue;
                }
                if (chNew[node.Name] != null)
                {
                    node.InnerText = chNew[node.Name].InnerText;
                }
            }

            // Only episodes whose Guid is not already in the file are appended; posts that already
            // exist are left unchanged. New Guids are not added to the index, so two new episodes
            // that share a Guid are both appended.
            foreach (PodcastEpisodeItem postInfo in postInfos)
            {
                if (!postGuidList.Keys.Contains(postInfo.Guid))
                {
                    XmlElement postNew = WritePostXML(postInfo);
                    if (postGuidList.Count > 0 && postGuidList.ContainsKey(postInfo.Guid))
                    {
                        foreach (XmlNode node in postGuidList[postInfo.Guid].ChildNodes)
                        {
                            XmlNode newNode = node[node.Name];
                            if (newNode == null) continue;
                            node.InnerText = postNew[node.Name].InnerText;
                        }
                    }
                    doc.LastChild.AppendChild(doc.ImportNode(postNew, true));
                }
            }
            doc.Save(xmlPath);

            return xmlPath;
        }

        /// <summary>
        /// Builds a new file from scratch with one Post for each episode in list order; an empty
        /// list yields a channel with no posts.
        /// </summary>
        private string GetPodcastXmlCreateFile(PodcastChannelInfo channelInfo, List<PodcastEpisodeItem> postInfos)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement chNew = WriteChannelXML(channelInfo);
            doc.AppendChild(doc.ImportNode(chNew, true));
            foreach (PodcastEpisodeItem postInfo in postInfos)
            {
                XmlElement postNew = WritePostXML(postInfo);
                doc.LastChild.AppendChild(doc.ImportNode(postNew, true));
            }
            string folderName = PodcastDownloadAgent.ConvertAvailableFileName(channelInfo.Title);
            string xmlPath = devicePodcastVM.Plugin.PluginHost.EnvironVar.DefaultPodcastFolder.TrimEnd('\\') + "\\" + folderName + "\\" + folderName + ".xml";
            if (!Directory.Exists(Path.GetDirectoryName(xmlPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
            }
            doc.Save(xmlPath);
            return xmlPath;
        }

        /// <summary>
        /// Elements are created in a private XmlDocument, so callers must use ImportNode before
        /// appending them to their own document.
        /// </summary>
        private XmlElement WriteChannelXML(PodcastChannelInfo channelInfo)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement chElem = doc.CreateElement("channel");
            XmlElement node = doc.CreateElement("ChannelURL"); node.InnerText = channelInfo.ChannelURL;
            chElem.AppendChild(node);
            node = doc.CreateElement("Title"); node.InnerText = channelInfo.Title;
            chElem.AppendChild(node);
            node = doc.CreateElement("SubTitle"); node.InnerText = channelInfo.SubTitle;
            chElem.AppendChild(node);
            node = doc.CreateElement("Description"); node.InnerText = channelInfo.Description;
            chElem.AppendChild(node);
            node = doc.CreateElement("Author"); node.InnerText = channelInfo.Author;
            chElem.AppendChild(node);
            node = doc.CreateElement("Summary"); node.InnerText = channelInfo.Summary;
            chElem.AppendChild(node);
            node = doc.CreateElement("Link"); node.InnerText = channelInfo.Link;
            chElem.AppendChild(node);
            node = doc.CreateElement("Guid"); node.InnerText = channelInfo.Guid;
            chElem.AppendChild(node);
            node = doc.CreateElement("LastBuildDate"); node.InnerText = channelInfo.LastBuildDate.ToString();
            chElem.AppendChild(node);
            node = doc.CreateElement("LastUpdateDate"); node.InnerText = channelInfo.LastUpdateDate.ToString();
            chElem.AppendChild(node);
            node = doc.CreateElement("WebMaster"); node.InnerText = channelInfo.WebMaster;
            chElem.AppendChild(node);
            node = doc.CreateElement("ImageURL"); node.InnerText = channelInfo.ImageUrl;
            chElem.AppendChild(node);
            // Only the file name of the image is stored, and it is empty when that image file does
            // not exist locally.
            node = doc.CreateElement("imgPath"); node.InnerText = File.Exists(channelInfo.ImagePath) ? Path.GetFileName(channelInfo.ImagePath) : string.Empty;
            chElem.AppendChild(node);
            node = doc.CreateElement("Category"); node.InnerText = channelInfo.Category;
            chElem.AppendChild(node);
            return chElem;
        }

        /// <summary>
        /// Builds a Post element in its own document; its Guid child is the key the merge methods
        /// match on.
        /// </summary>
        private XmlElement WritePostXML(PodcastEpisodeItem postInfo)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement postElem = doc.CreateElement("Post");
            XmlElement node = doc.CreateElement("Title"); node.InnerText = postInfo.Title;
            postElem.AppendChild(node);
            node = doc.CreateElement("SubTitle"); node.InnerText = postInfo.SubTitle;
            postElem.AppendChild(node);
            node = doc.CreateElement("Description"); node.InnerText = postInfo.Description;
            postElem.AppendChild(node);
            node = doc.CreateElement("Author"); node.InnerText = postInfo.Author;
            postElem.AppendChild(node);
            node = doc.CreateElement("Summary"); node.InnerText = postInfo.Summary;
            postElem.AppendChild(node);
            node = doc.CreateElement("Link"); node.InnerText = postInfo.Link;
            postElem.AppendChild(node);
            node = doc.CreateElement("Guid"); node.InnerText = postInfo.Guid;
            postElem.AppendChild(node);
            node = doc.CreateElement("PublishDate"); node.InnerText = postInfo.PublishDate.ToString();
            postElem.AppendChild(node);
            node = doc.CreateElement("Rating"); node.InnerText = postInfo.Rating;
            postElem.AppendChild(node);
            node = doc.CreateElement("Duration"); node.InnerText = postInfo.Duration;
            postElem.AppendChild(node);
            node = doc.CreateElement("Url"); node.InnerText = postInfo.Url;
            postElem.AppendChild(node);
            node = doc.CreateElement("Length"); node.InnerText = postInfo.Length;
            postElem.AppendChild(node);
            node = doc.CreateElement("Type"); node.InnerText = postInfo.Type;
            postElem.AppendChild(node);
            // Only the media file's name is kept, not its folder.
            node = doc.CreateElement("FilePath"); node.InnerText = Path.GetFileName(postInfo.FilePath);
            postElem.AppendChild(node);
            node = doc.CreateElement("DetailMediaTypeString"); node.InnerText = postInfo.DetailMediaTypeString;
            postElem.AppendChild(node);
            node = doc.CreateElement("DRMProperty"); node.InnerText = postInfo.DRMProperty;
            postElem.AppendChild(node);
            node = doc.CreateElement("BitRate"); node.InnerText = postInfo.BitRate;
            postElem.AppendChild(node);
            node = doc.CreateElement("SamplingRate"); node.InnerText = postInfo.SamplingRate;
            postElem.AppendChild(node);
            node = doc.CreateElement("AudioCodec"); node.InnerText = postInfo.AudioCodec;
            postElem.AppendChild(node);
            node = doc.CreateElement("VideoCodec"); node.InnerText = postInfo.VideoCodec;
            postElem.AppendChild(node);
            return postElem;
        }

    }
}
