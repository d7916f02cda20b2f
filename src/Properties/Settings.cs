/*
 * Stores the list view layout per user through ApplicationSettingsBase: the ordered column names
 * and their widths. Default is one instance that every caller shares.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace Evvinor.Plugin.Properties
{
    /// <summary>
    /// User settings of the plug-in: the list view's columns and their widths.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that it can be reached from several threads.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default lists seven of ItemPodcast.Columns and leaves out ID, PodcastEpisode,
        /// LinkError and PlayState.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n"
            + "<string>PodcastName</string><string>PodcastClass</string><string>PodcastPlayDuration</string><string>PodcastReleaseDate</string>"
            + "<string>PodcastDescription</string><string>PodcastCategory</string><string>PodcastFileSize</string>\r\n</ArrayOfString>")]
        public StringCollection ColumnHeaders
        {
            get { return (StringCollection)this["ColumnHeaders"]; }
            set { this["ColumnHeaders"] = value; }
        }

        /// <summary>
        /// The default is an empty list. Its count differs from the view's column count, so
        /// RestoreColumnWidths leaves the widths unchanged until widths have been saved.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfDouble xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public List<double> ColumnHeaderSize
        {
            get { return (List<double>)this["ColumnHeaderSize"]; }
            set { this["ColumnHeaderSize"] = value; }
        }
    }
}
