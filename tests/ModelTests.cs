/*
 * Tests the podcast model without a device or network. It covers PodcastXMLParseHelper reading and
 * editing a saved channel XML file, and ItemPodcast channels and episodes with their summed
 * values, search and sorting. It also covers PodcastDataCollectionMaker grouping episodes per
 * channel and scanning a folder tree. ChannelXml and Post build a channel file as a string, while
 * Episode and Channel build in-memory trees. Tests that touch the disk use a GUID-named path under
 * the temp folder and remove it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Plugin.DevicePodcast;
using Evvinor.Plugin.DevicePodcast.Model;
using Xunit;

public class ModelTests
{
    /// <summary>
    /// Concatenation below writes this in the current culture's default format, so the date asserts
    /// check that the parser reads that format back, including the non-zero seconds.
    /// </summary>
    static readonly DateTime Built = new DateTime(2012, 3, 4, 15, 6, 7);

    // A channel file in the format of PodcastXmlParserHelper.WriteChannelXML / WritePostXML.
    static string ChannelXml(string imgPath)
    {
        // Empty elements stand for fields with no value. Only imgPath varies, so the image
        // fallback can be tested.
        return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<channel><ChannelURL>http://feed.example/rss</ChannelURL>"
            + "<Title>Tech Talk</Title><SubTitle /><Description>Weekly tech</Description><Author /><Summary /><Link /><Guid />"
            + "<LastBuildDate>" + Built + "</LastBuildDate><LastUpdateDate>" + Built + "</LastUpdateDate><WebMaster />"
            + "<ImageURL>http://feed.example/logo.jpg</ImageURL><imgPath>" + imgPath + "</imgPath><Category>Tech</Category>"
            + Post("g1", "Rust Weekly", "audio/mpeg", "rust.mp3") + Post("g2", "Go Video", "video/mp4", "go.mp4")
            + "</channel>";
    }

    static string Post(string guid, string title, string type, string file)
    {
        // FilePath holds a bare file name, which the parser exposes as MediaFileName. The MIME
        // type in Type decides the episode's class.
        return "<Post><Title>" + title + "</Title><SubTitle /><Description>About " + title + "</Description><Author /><Summary />"
            + "<Link /><Guid>" + guid + "</Guid><PublishDate>" + Built + "</PublishDate><Rating /><Duration>10:00</Duration>"
            + "<Url>http://feed.example/" + file + "</Url><Length>100</Length><Type>" + type + "</Type><FilePath>" + file + "</FilePath>"
            + "<DetailMediaTypeString /><DRMProperty /><BitRate /><SamplingRate /><AudioCodec /><VideoCodec /></Post>";
    }

    static ItemPodcast Episode(string name, long duration, long size)
    {
        ItemPodcast episode = new ItemPodcast(true) { PodcastName = name, PodcastDescription = name + " notes" };
        // Duration and FileSize live in the metadata, and the channel totals are summed from them.
        episode.Metadata = new AudioMetadata { Duration = duration, FileSize = size, FilePath = name + ".mp3" };
        return episode;
    }

    static ItemPodcast Channel(int id, params ItemPodcast[] episodes)
    {
        ItemPodcast channel = new ItemPodcast(false) { ID = id, PodcastName = "Channel " + id };
        foreach (ItemPodcast episode in episodes)
        {
            // AddEpisodeItem also sets the episode's Parent, which later asserts rely on.
            channel.AddEpisodeItem(episode);
        }
        return channel;
    }

    [Fact]
    public void ParsesChannelAndEpisodes()
    {
        int luid = 5;
        // luid is the next free id. Parsing gives one to the channel and one to each post in file
        // order, then leaves luid just past the last: here 5 for the channel, 6 and 7 for the
        // posts, and luid ends at 8.
        ItemPodcast channel = PodcastXMLParseHelper.ParseItemPodcast(ChannelXml("Tech Talk.jpg"), ref luid);

        Assert.Equal("Tech Talk", channel.PodcastName);
        Assert.Equal("http://feed.example/rss", channel.PodcastUrl);
        Assert.Equal("Tech Talk.jpg", channel.ImageURL);
        Assert.Equal(Built, channel.PodcastReleaseDate);
        Assert.Equal(new[] { "Rust Weekly", "Go Video" }, channel.Children.Select(e => e.PodcastName));
        // audio/mpeg maps to Audio and video/mp4 maps to Video.
        Assert.Equal(new[] { PodcastClass.Audio, PodcastClass.Video }, channel.Children.Select(e => e.PodcastClass));
        Assert.Equal(new[] { "rust.mp3", "go.mp4" }, channel.Children.Select(e => e.MediaFileName));
        Assert.All(channel.Children, e => Assert.Same(channel, e.Parent));
        // Category appears once, on the channel, and is copied into every episode.
        Assert.All(channel.Children, e => Assert.Equal("Tech", e.PodcastCategory));
        Assert.Equal(new[] { 5, 6, 7 }, new[] { channel.ID }.Concat(channel.Children.Select(e => e.ID)));
        Assert.Equal(8, luid);

        // With an empty imgPath, ImageURL falls back to the feed's ImageURL. Ids 8 to 10 are used,
        // so luid becomes 11.
        ItemPodcast noImageFile = PodcastXMLParseHelper.ParseItemPodcast(ChannelXml(""), ref luid);
        Assert.Equal("http://feed.example/logo.jpg", noImageFile.ImageURL);
        Assert.Equal(11, luid);
    }

    [Fact]
    public void TextThatIsNotChannelXmlGivesNull()
    {
        int luid = 1;
        Assert.Null(PodcastXMLParseHelper.ParseItemPodcast("not xml at all", ref luid));
        // XML whose root is rss rather than channel is rejected just like plain text.
        Assert.Null(PodcastXMLParseHelper.ParseItemPodcast("<rss><channel><Title>x</Title></channel></rss>", ref luid));
        // A failed parse uses up no ids, so luid stays at 1.
        Assert.Equal(1, luid);
    }

    [Fact]
    public void DeleteEpisodeXmlKeepsTheOtherEpisode()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        File.WriteAllText(path, ChannelXml("a.jpg"));
        try
        {
            int luid = 1;
            ItemPodcast channel = PodcastXMLParseHelper.ParseItemPodcast(File.ReadAllText(path), ref luid);
            // DeleteEpisodeXML rewrites the file in place. Re-reading it checks that the post is
            // gone and the channel fields stayed.
            PodcastXMLParseHelper.DeleteEpisodeXML(path, channel.Children[0]);

            ItemPodcast reread = PodcastXMLParseHelper.ParseItemPodcast(File.ReadAllText(path), ref luid);
            Assert.Equal("Tech Talk", reread.PodcastName);
            Assert.Equal(new[] { "Go Video" }, reread.Children.Select(e => e.PodcastName));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void MergingAnEpisodeAlreadyInTheChannelXmlUpdatesItsPost()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        File.WriteAllText(path, ChannelXml("a.jpg"));
        try
        {
            // The guid matches the first post in the file, so the merge must update that post
            // rather than add a third one.
            PodcastEpisodeItem sent = new PodcastEpisodeItem { Guid = "g1", Title = "Rust Weekly 2", Type = "audio/mpeg", FilePath = "rust_001.mp3" };
            // The method is private, so it is found by name and exact parameter types.
            // PodcastXmlParserHelper is a different class from PodcastXMLParseHelper.
            typeof(PodcastXmlParserHelper).GetMethod("GetPodcastXmlMergeFile", BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new[] { typeof(string), typeof(PodcastChannelInfo), typeof(PodcastEpisodeItem) }, null)
                .Invoke(new PodcastXmlParserHelper(null), new object[] { path, new PodcastChannelInfo { Title = "Tech Talk" }, sent });

            int luid = 1;
            ItemPodcast reread = PodcastXMLParseHelper.ParseItemPodcast(File.ReadAllText(path), ref luid);
            // The updated post keeps its place at the front, and the other post is unchanged.
            Assert.Equal(new[] { "Rust Weekly 2", "Go Video" }, reread.Children.Select(e => e.PodcastName));
            Assert.Equal("rust_001.mp3", reread.Children[0].MediaFileName);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void EpisodeReadsItsChannelsXmlStorageAndSums()
    {
        ItemPodcast channel = Channel(1, Episode("a", 30, 300), Episode("b", 10, 100));
        // These are set only on the channel, and the episode reports the channel's values.
        channel.XMLFilePath = @"\Podcast\Tech\Tech.xml";
        channel.StorageType = EStorageType.External_Add1;

        Assert.Equal(@"\Podcast\Tech\Tech.xml", channel.Children[1].XMLFilePath);
        Assert.Equal(EStorageType.External_Add1, channel.Children[1].StorageType);
        // A channel's play time and size are the sums over its episodes: 30 + 10 = 40 and 300 +
        // 100 = 400.
        Assert.Equal(40, channel.PodcastPlayDuration);
        Assert.Equal(400, channel.PodcastFileSize);
        // ArrayValue and the tab-separated ToString each give one field per entry in Columns.
        Assert.Equal(ItemPodcast.Columns.Count, channel.ArrayValue.Length);
        Assert.Equal(ItemPodcast.Columns.Count, channel.ToString().Split('\t').Length);
    }

    [Fact]
    public void PathHelperTakesOnlyTheLeadingParent()
    {
        Assert.Equal("Tech.xml", PathStringHelper.GetPathName(@"Tech\Tech.xml"));
        // The input contains \Podcast twice. Only the leading one becomes E:\Podcast, so a plain
        // replace of every match would give the wrong path.
        Assert.Equal(@"E:\Podcast\Tech\Podcast Talk.mp3", PathStringHelper.ChangeParent(@"\Podcast", @"E:\Podcast", @"\Podcast\Tech\Podcast Talk.mp3"));
    }

    [Fact]
    public void ContainsMatchesNameOrDescriptionIgnoringCaseAndChannelByEpisode()
    {
        ItemPodcast channel = Channel(1, Episode("Rust Weekly", 1, 1), Episode("Go Daily", 1, 1));

        // Matching ignores case and checks the name or the description. DAILY NOTES matches the
        // description built from the name plus " notes".
        Assert.True(channel.Children[0].Contains("rust"));
        Assert.True(channel.Children[1].Contains("DAILY NOTES"));
        Assert.False(channel.Children[1].Contains("rust"));
        // A channel matches on its own name or on any of its episodes, and "weekly" is only in an
        // episode.
        Assert.True(channel.Contains("weekly"));
        Assert.True(channel.Contains("channel 1"));
        Assert.False(channel.Contains("python"));
    }

    [Fact]
    public void SortEpisodeOrdersByColumnThenName()
    {
        ItemPodcast channel = Channel(1, Episode("c", 20, 1), Episode("a", 30, 1), Episode("b", 20, 1));

        // Ascending by duration, b and c tie at 20 and are ordered by name, and a at 30 comes
        // last, giving bca.
        channel.SortEpisode("PodcastPlayDuration", true);
        Assert.Equal("bca", string.Concat(channel.Children.Select(e => e.PodcastName)));
        // Descending puts a first, but the tie between b and c is still broken by ascending name,
        // giving abc.
        channel.SortEpisode("PodcastPlayDuration", false);
        Assert.Equal("abc", string.Concat(channel.Children.Select(e => e.PodcastName)));
        channel.SortEpisode("PodcastName", false);
        Assert.Equal("cba", string.Concat(channel.Children.Select(e => e.PodcastName)));

        // The comparer's second argument means ascending, as in SortEpisode, and the comparer
        // orders channels as well.
        ItemPodcast.ItemPodcastComparer byName = new ItemPodcast.ItemPodcastComparer("PodcastName", true);
        Assert.True(byName.Compare(Channel(2), Channel(3)) < 0);
    }

    [Fact]
    public void MakerGroupsEpisodesByChannelWithoutMovingThem()
    {
        ItemPodcast one = Channel(1, Episode("a", 1, 1), Episode("b", 1, 1));
        ItemPodcast two = Channel(2, Episode("c", 1, 1));
        PodcastDataCollectionMaker maker = new PodcastDataCollectionMaker("dev", 0);

        // Episodes from the two channels are added interleaved. The maker groups them into one
        // entry per channel, in order of first appearance, and keeps the add order within each
        // channel.
        maker.Add(one.Children[0]);
        maker.Add(two.Children[0]);
        maker.Add(one.Children[1]);

        Assert.Equal(2, maker.Count);
        Assert.Equal(new[] { 1, 2 }, maker.ListPodcast.Select(c => c.ID));
        Assert.Equal(new[] { "a", "b" }, maker.ListPodcast[0].Children.Select(e => e.PodcastName));
        // Adding an episode to the maker leaves its Parent as the original channel.
        Assert.Same(one, one.Children[0].Parent);
        // PostMediaPaths lists each episode's metadata FilePath, in add order, under the key
        // passed to the constructor.
        Assert.Equal(new[] { "a.mp3", "b.mp3" }, maker.ListPodcast[0].GetPodcastData("dev").PostMediaPaths);
    }

    [Fact]
    public void MakeCollectionFromPCSplitsXmlJpgAndMedia()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        string folder = Path.Combine(root, "Tech");
        Directory.CreateDirectory(folder);
        foreach (string name in new[] { "Tech.xml", "Tech.jpg", "a.mp3", "b.mp4" })
        {
            File.WriteAllText(Path.Combine(folder, name), "x");
        }
        try
        {
            PodcastDataCollection collection = PodcastDataCollectionMaker.MakePodcastDataCollectionFromPC(root);

            // One channel folder gives one entry. The .xml file becomes the channel XML, the .jpg
            // becomes its image, and every other file is treated as media.
            PodcastData data = Assert.Single(collection);
            Assert.Equal(Path.Combine(folder, "Tech.xml"), data.ChannelXMLPath);
            Assert.Equal(Path.Combine(folder, "Tech.jpg"), data.ChannelImagePath);
            // Media names are sorted before comparing because directory listing order is not
            // fixed.
            Assert.Equal(new[] { "a.mp3", "b.mp4" }, data.PostMediaPaths.Select(Path.GetFileName).OrderBy(n => n));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
