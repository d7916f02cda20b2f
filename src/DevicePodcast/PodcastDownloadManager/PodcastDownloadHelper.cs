/*
 * Downloads a podcast RSS feed and turns it into a PodcastChannelInfo with one PodcastEpisodeItem
 * per item, reporting the outcome through the PodcastFeedTask. AsyncFeedRss checks the address,
 * downloads with WebClient, and on completion parses with ParseRss. ParseRss reads plain and
 * iTunes-namespace elements through Text and Attribute, which give an empty string for anything
 * missing, and converts dates with ParseRfc822Date. IsSuccess is Success exactly when a channel
 * was parsed.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace Evvinor.Plugin.DevicePodcast
{
    public enum UpdateResult
    {
        Success,
        Fail
    }

    public delegate void FeedComplete(object sender, PodcastFeedTask task);

    public class PodcastDownloadHelper
    {
        /// <summary>
        /// These are iTunes podcast extension elements such as itunes:author and itunes:image.
        /// </summary>
        private static readonly XNamespace Itunes = "http://www.itunes.com/dtds/podcast-1.0.dtd";
        /// <summary>
        /// The formats match the text after the weekday comma and before the zone, with either
        /// four- or two-digit years, with or without seconds.
        /// </summary>
        private static readonly string[] DateFormats = { "d MMM yyyy HH:mm:ss", "d MMM yyyy HH:mm", "d MMM yy HH:mm:ss", "d MMM yy HH:mm" };
        /// <summary>
        /// ZoneNames and ZoneHours are paired by index and give each named zone's offset from UTC
        /// in hours.
        /// </summary>
        private static readonly string[] ZoneNames = { "GMT", "UT", "UTC", "Z", "EST", "EDT", "CST", "CDT", "MST", "MDT", "PST", "PDT" };
        private static readonly int[] ZoneHours = { 0, 0, 0, 0, -5, -4, -6, -5, -7, -6, -8, -7 };

        // The VM is not kept: a field of its (WPF) type would keep this class from loading without WPF (tests under Mono).
        public PodcastDownloadHelper(DevicePodcastVM vm)
        {
        }

        /// <summary>
        /// Fetches feedTask.Url asynchronously; Completed is raised on the caller's SynchronizationContext
        /// (WebClient posts its completion there) with ChannelInfo null when the answer is no RSS feed.
        /// An address that is no URI ends the same way, at once.
        /// </summary>
        public void AsyncFeedRss(PodcastFeedTask feedTask)
        {
            Uri uri;
            // A relative or malformed address fails at once, and Completed is raised before this
            // method returns.
            if (!Uri.TryCreate(feedTask.Url, UriKind.Absolute, out uri))
            {
                PodcastLog.Log("[DevicePodcast : AsyncFeedRss] no address: " + feedTask.Url);
                feedTask.ChannelInfo = null;
                feedTask.IsSuccess = UpdateResult.Fail;
                feedTask.CallCompleted();
                return;
            }
            WebClient client = new WebClient();
            client.DownloadDataCompleted += delegate (object sender, DownloadDataCompletedEventArgs e)
            {
                client.Dispose();
                // ChannelInfo is cleared first, so a download error or a parse exception leaves it
                // null and ends as Fail.
                feedTask.ChannelInfo = null;
                try
                {
                    // The Result is read only when the download neither failed nor was cancelled.
                    if (e.Error == null && !e.Cancelled)
                    {
                        feedTask.ChannelInfo = ParseRss(XDocument.Load(new MemoryStream(e.Result)), feedTask.Url);
                    }
                }
                catch (Exception err)
                {
                    PodcastLog.Log("[DevicePodcast : AsyncFeedRss] " + err.Message);
                }
                feedTask.IsSuccess = feedTask.ChannelInfo != null ? UpdateResult.Success : UpdateResult.Fail;
                feedTask.CallCompleted();
            };
            client.DownloadDataAsync(uri);
        }

        private static PodcastChannelInfo ParseRss(XDocument doc, string url)
        {
            // Only an "rss" root with a "channel" child is parsed, and any other document gives
            // null.
            XElement channel = doc.Root.Name == "rss" ? doc.Root.Element("channel") : null;
            if (channel == null)
            {
                return null;
            }

            PodcastChannelInfo info = new PodcastChannelInfo();
            info.ChannelURL = url;
            info.Title = Text(channel, "title");
            info.SubTitle = Text(channel, Itunes + "subtitle");
            info.Description = Text(channel, "description");
            info.Author = Text(channel, Itunes + "author");
            info.Summary = Text(channel, Itunes + "summary");
            info.Link = Text(channel, "link");
            info.ImageUrl = Attribute(channel.Element(Itunes + "image"), "href");
            // The plain RSS <image><url> is used when itunes:image has no href.
            if (info.ImageUrl == string.Empty && channel.Element("image") != null)
            {
                info.ImageUrl = Text(channel.Element("image"), "url");
            }
            info.Category = Attribute(channel.Element(Itunes + "category"), "text");
            if (info.Category == string.Empty)
            {
                info.Category = Text(channel, "category");
            }
            info.episodeItems = new ObservableCollection<PodcastEpisodeItem>();

            foreach (XElement item in channel.Elements("item"))
            {
                PodcastEpisodeItem episode = new PodcastEpisodeItem();
                episode.Title = Text(item, "title");
                episode.SubTitle = Text(item, Itunes + "subtitle");
                episode.ChannelTitle = info.Title;
                episode.Description = Text(item, "description");
                episode.Author = Text(item, Itunes + "author");
                episode.Summary = Text(item, Itunes + "summary");
                episode.Link = Text(item, "link");
                episode.Guid = Text(item, "guid");
                // A missing pubDate gives an empty string, which ParseRfc822Date turns into
                // DateTime.MinValue.
                episode.PublishDate = ParseRfc822Date(Text(item, "pubDate"));
                episode.Duration = Text(item, Itunes + "duration");
                XElement enclosure = item.Element("enclosure");
                // With no enclosure, Url, Length and Type are all empty strings.
                episode.Url = Attribute(enclosure, "url");
                episode.Length = Attribute(enclosure, "length");
                episode.Type = Attribute(enclosure, "type");
                info.episodeItems.Add(episode);
            }

            if (channel.Element("lastBuildDate") != null)
            {
                info.LastBuildDate = ParseRfc822Date(Text(channel, "lastBuildDate"));
            }
            else
            {
                info.UpdateLastBuildDate();
            }
            return info;
        }

        private static string Text(XElement parent, XName name)
        {
            XElement element = parent.Element(name);
            return element != null ? element.Value.Trim() : string.Empty;
        }

        private static string Attribute(XElement element, XName name)
        {
            XAttribute attribute = element != null ? element.Attribute(name) : null;
            return attribute != null ? attribute.Value.Trim() : string.Empty;
        }

        /// <summary>
        /// RFC 822 date as feeds write it ("Tue, 02 Jan 2024 03:04:05 GMT", "... +0900", "... EST"), as local time.
        /// </summary>
        private static DateTime ParseRfc822Date(string text)
        {
            // Everything up to the first comma, the weekday, is dropped. Without a comma, IndexOf
            // returns -1, so the whole text is kept.
            string value = text.Substring(text.IndexOf(',') + 1).Trim();
            int space = value.LastIndexOf(' ');
            // The zone is the last space-separated token, upper-cased.
            string zone = space > 0 ? value.Substring(space + 1).ToUpperInvariant() : string.Empty;
            int zoneIndex = Array.IndexOf(ZoneNames, zone);
            int hhmm;
            TimeSpan offset;
            if (zoneIndex >= 0)
            {
                offset = TimeSpan.FromHours(ZoneHours[zoneIndex]);
            }
            else if (zone.Length == 5 && (zone[0] == '+' || zone[0] == '-') && int.TryParse(zone.Substring(1), out hhmm))
            {
                // Numeric zones are read as hhmm. "+0930" gives 930, which becomes 9 h 30 min;
                // "-0500" gives 500, which becomes 5 h and is then negated.
                offset = new TimeSpan(hhmm / 100, hhmm % 100, 0);
                offset = zone[0] == '-' ? offset.Negate() : offset;
            }
            else
            {
                // MinValue marks an unknown zone and sends parsing to the fallback below.
                offset = TimeSpan.MinValue;
            }

            DateTime date;
            if (offset != TimeSpan.MinValue
                && DateTime.TryParseExact(value.Substring(0, space), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
            {
                // The parsed wall-clock time is tied to its zone offset and then converted to
                // local time.
                return new DateTimeOffset(date, offset).LocalDateTime;
            }
            // The fallback tries the whole original text with invariant culture and gives
            // DateTime.MinValue if that fails as well.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }
    }
}
