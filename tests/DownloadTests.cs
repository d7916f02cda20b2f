/*
 * Tests the plug-in's network code against a small HTTP server on the loopback address: feed
 * reading through PodcastDownloadHelper.AsyncFeedRss, file downloads through PodcastDownloadTask's
 * WebClient, and PodcastDownloadAgent's file-name helpers. Each network test starts a LocalServer
 * that serves one fixed body. It then waits on an event that the asynchronous completion callback
 * sets, and checks the results on the test thread. Waits are capped at ten seconds, so a callback
 * that never fires fails an assert instead of hanging the run.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evvinor.Plugin.DevicePodcast;
using Xunit;

public class DownloadTests
{
    /// <summary>
    /// Two items cover both ends of the parser. The first fills every field and has a non-ASCII
    /// title, which only survives if the body is decoded as UTF-8. The second has only a few
    /// fields, a single-digit day and a numeric offset instead of GMT. The channel category is
    /// nested so the tests can show which level is read.
    /// </summary>
    private const string Feed = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rss version=""2.0"" xmlns:itunes=""http://www.itunes.com/dtds/podcast-1.0.dtd"">
<channel>
<title>Test Cast</title><link>http://127.0.0.1/cast</link><description>About things</description>
<lastBuildDate>Wed, 03 Jan 2024 10:00:00 GMT</lastBuildDate>
<itunes:subtitle>Sub</itunes:subtitle><itunes:author>Ann</itunes:author><itunes:summary>Sum</itunes:summary>
<itunes:image href=""http://127.0.0.1/c.jpg""/><itunes:category text=""Technology""><itunes:category text=""Podcasting""/></itunes:category>
<item><title>Épisode 1</title><link>http://127.0.0.1/1</link><guid>g1</guid><description>First</description>
<pubDate>Tue, 02 Jan 2024 03:04:05 GMT</pubDate><itunes:author>Bob</itunes:author><itunes:summary>S1</itunes:summary>
<itunes:subtitle>Sub1</itunes:subtitle><itunes:duration>10:00</itunes:duration>
<enclosure url=""http://127.0.0.1/1.mp3"" length=""1234"" type=""audio/mpeg""/></item>
<item><title>Episode 2</title><guid>g2</guid><pubDate>Mon, 1 Jan 2024 09:00:00 +0900</pubDate>
<enclosure url=""http://127.0.0.1/2.mp4"" length=""99"" type=""video/mp4""/></item>
</channel></rss>";

    [Fact]
    public void FeedIsReadIntoChannelAndEpisodes()
    {
        PodcastFeedTask task;
        // The server is disposed before the asserts, because Fetch has already waited for
        // Completed and the task holds the results.
        using (LocalServer server = new LocalServer("application/rss+xml", Encoding.UTF8.GetBytes(Feed)))
        {
            task = Fetch(server.Url + "feed.xml");
        }

        PodcastChannelInfo channel = task.ChannelInfo;
        Assert.Equal(UpdateResult.Success, task.IsSuccess);
        // ChannelURL comes from the requested address, not from the feed's link element.
        Assert.EndsWith("/feed.xml", channel.ChannelURL);
        // Category expects only the outer category's text, not the nested one.
        Assert.Equal(new[] { "Test Cast", "Sub", "About things", "Ann", "Sum", "http://127.0.0.1/cast", "http://127.0.0.1/c.jpg", "Technology" },
            new[] { channel.Title, channel.SubTitle, channel.Description, channel.Author, channel.Summary, channel.Link, channel.ImageUrl, channel.Category });
        // Dates are stored as local time, so the expected values go through LocalDateTime and the
        // test holds in any time zone.
        Assert.Equal(new DateTimeOffset(2024, 1, 3, 10, 0, 0, TimeSpan.Zero).LocalDateTime, channel.LastBuildDate);
        Assert.Equal(2, channel.episodeItems.Count);

        PodcastEpisodeItem first = channel.episodeItems[0];
        // ChannelTitle is copied from the channel into each episode, and the enclosure length
        // stays a string.
        Assert.Equal(new[] { "Épisode 1", "Sub1", "Test Cast", "First", "Bob", "S1", "http://127.0.0.1/1", "g1", "10:00", "http://127.0.0.1/1.mp3", "1234", "audio/mpeg" },
            new[] { first.Title, first.SubTitle, first.ChannelTitle, first.Description, first.Author, first.Summary, first.Link, first.Guid, first.Duration, first.Url, first.Length, first.Type });
        Assert.Equal(new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.Zero).LocalDateTime, first.PublishDate);

        PodcastEpisodeItem second = channel.episodeItems[1];
        Assert.Equal(new[] { "Episode 2", "Test Cast", "g2", "http://127.0.0.1/2.mp4", "99", "video/mp4" },
            new[] { second.Title, second.ChannelTitle, second.Guid, second.Url, second.Length, second.Type });
        // Nine o'clock at plus nine hours is midnight UTC, so this checks that the offset is
        // applied rather than dropped.
        Assert.Equal(new DateTimeOffset(2024, 1, 1, 9, 0, 0, TimeSpan.FromHours(9)).LocalDateTime, second.PublishDate);
    }

    [Fact]
    public void AnswerThatIsNoFeedEndsWithoutChannel()
    {
        // Both bodies come back with a successful response, so the Fail here comes from parsing
        // and not from the request.
        foreach (string body in new[] { "<html><body>Not here</body></html>", "plain text, no xml" })
        {
            using (LocalServer server = new LocalServer("text/html", Encoding.UTF8.GetBytes(body)))
            {
                PodcastFeedTask task = Fetch(server.Url);
                Assert.Null(task.ChannelInfo);
                Assert.Equal(UpdateResult.Fail, task.IsSuccess);
            }
        }

        // The three addresses are a port with no listener, an empty string and text that is not a
        // URI. Each must still raise Completed, or Fetch times out, and each must report Fail.
        foreach (string url in new[] { "http://127.0.0.1:" + FreePort() + "/feed.xml", "", "no address" })
        {
            PodcastFeedTask unreachable = Fetch(url);
            Assert.Null(unreachable.ChannelInfo);
            Assert.Equal(UpdateResult.Fail, unreachable.IsSuccess);
        }
    }

    [Fact]
    public void DownloadTaskDownloadsAndRaisesCompletedWithItself()
    {
        // A fixed seed gives the same bytes on every run.
        byte[] data = new byte[200000];
        new Random(5).NextBytes(data);
        string folder = NewFolder();
        PodcastDownloadTask task = new PodcastDownloadTask();
        object sender = null;
        AsyncCompletedEventArgs args = null;
        // AutoResetEvent clears itself when WaitOne returns, so the second round waits for a new
        // completion.
        AutoResetEvent done = new AutoResetEvent(false);
        // The sender is recorded to check that the task, not its WebClient, is reported as the
        // source.
        task.DownloadFileCompleted += (s, e) => { sender = s; args = e; done.Set(); };

        using (LocalServer server = new LocalServer("audio/mpeg", data))
        {
            foreach (string name in new[] { "a.mp3", "b.mp3" })
            {
                // The same task is reused, with RestoreTask called before each round, and the
                // second download must complete like the first.
                task.RestoreTask();
                task.DownloadFilePath = Path.Combine(folder, name);
                task.WebClient.DownloadFileAsync(new Uri(server.Url + name), task.DownloadFilePath);

                Assert.True(done.WaitOne(10000));
                Assert.Same(task, sender);
                Assert.Null(args.Error);
                Assert.Equal(data, File.ReadAllBytes(task.DownloadFilePath));
            }
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void AgentFileNamesGetDateSuffixNumberAndValidCharacters()
    {
        string folder = NewFolder();
        string title = Path.Combine(folder, "Show");
        DateTime date = new DateTime(2024, 1, 2);

        // The name is the title, then the date as year_month_day in parentheses, then the
        // extension.
        string first = PodcastDownloadAgent.GetFileNameOfEpisode(title, date, ".mp3");
        Assert.Equal(title + " (2024_01_02).mp3", first);
        // Creating the file takes the name, so the next call must pick a numbered name: _001, and
        // then _002 once that one exists too.
        File.WriteAllText(first, "");
        string second = PodcastDownloadAgent.GetFileNameOfEpisode(title, date, ".mp3");
        Assert.Equal(title + " (2024_01_02)_001.mp3", second);
        File.WriteAllText(second, "");
        Assert.Equal(title + " (2024_01_02)_002.mp3", PodcastDownloadAgent.GetFileNameOfEpisode(title, date, ".mp3"));
        Directory.Delete(folder, true);

        Assert.Equal("host_a_b_c_d_e_f_g_h_i__", PodcastDownloadAgent.ConvertAvailableFileName("http://host/a:b*c?d\"e\\f<g>h|i\r\n"));
        Assert.Equal("Plain Name", PodcastDownloadAgent.ConvertAvailableFileName("Plain Name"));
    }

    /// <summary>
    /// Starts the asynchronous feed read and blocks until Completed fires. A helper built with null
    /// is enough for these calls.
    /// </summary>
    private static PodcastFeedTask Fetch(string url)
    {
        PodcastFeedTask task = new PodcastFeedTask();
        task.Url = url;
        ManualResetEvent done = new ManualResetEvent(false);
        // ManualResetEvent stays set, so a Completed raised before WaitOne starts is not lost.
        task.Completed += (s, t) => done.Set();
        new PodcastDownloadHelper(null).AsyncFeedRss(task);
        Assert.True(done.WaitOne(10000));
        return task;
    }

    private static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "DownloadTests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick an unused port. Stopping the listener at once leaves the
        // port free with nothing listening on it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // Answers every request on 127.0.0.1 with the same body until disposed.
    private sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Url { get; private set; }

        public LocalServer(string contentType, byte[] body)
        {
            // HttpListener prefixes must end with a slash.
            this.Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(this.Url);
            _listener.Start();
            // GetContext blocks until a request arrives. The Close in Dispose makes it throw, and
            // the empty catch then ends the loop.
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        context.Response.ContentType = contentType;
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            });
            // A background thread does not keep the test process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
