/*
 * Runs the real site end to end. SiteFixture finds web/start.sh by walking up from the test
 * binaries, writes test-* input files under web, starts the script with bash and polls /combo.axd
 * until it answers 200. SiteTests then requests combo.axd URLs, follows the 302 to the generated
 * file under /Scripts/AutoCreated/ and compares the merged text. Dispose sends SIGTERM to the
 * started process and deletes every test-* file, so the next run starts from the same inputs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace IxdeRex.Tests
{
    /// <summary>
    /// Starts the site with web/start.sh, as the README does, on input files that it writes, and stops it after.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// Also used to build remote items that point back at this same site, so remote fetching is
        /// tested against the files written here.
        /// </summary>
        public const string Site = "http://127.0.0.1:8080";

        private readonly Process _site;

        public string Web { get; }

        public SiteFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up one directory at a time; TrimEnd('/') drops the trailing slash of
            // BaseDirectory so GetDirectoryName returns the parent, not the same directory.
            while (!File.Exists(Path.Combine(dir, "web", "start.sh")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            Web = Path.Combine(dir, "web");
            Directory.CreateDirectory(Path.Combine(Web, "Styles"));
            Write("Scripts/test-a.js", "A");
            Write("Scripts/test-b.js", "B");
            // Large enough that the remote test sees it cut, while the two 4000-character files
            // below each come through whole.
            Write("Scripts/test-big.js", new string('z', 7000));
            Write("Scripts/test-c.js", new string('c', 4000));
            Write("Scripts/test-d.js", new string('d', 4000));
            // One character over MAX_MERGE_FILE_SIZE, so MergeStopsAt6MB can see the output stop
            // at exactly that size.
            Write("Scripts/test-6mb.js", new string('m', ComboHelper.MAX_MERGE_FILE_SIZE + 1));
            Write("test-secret.js", "SECRET");
            Write("Styles/test-a.css", "a{}");
            Write("Styles/test-b.css", "b{}");

            _site = Process.Start(new ProcessStartInfo("bash", Path.Combine(Web, "start.sh")) { UseShellExecute = false });
            // Polls at most 240 times at 500 ms, about two minutes, and goes on even if the site
            // never answered.
            for (int i = 0; i < 240 && !IsUp(); i++)
            {
                Thread.Sleep(500);
            }
        }

        public void Write(string path, string content)
        {
            File.WriteAllText(Path.Combine(Web, path), content);
        }

        public static HttpWebResponse Get(string pathAndQuery)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + pathAndQuery);
            // Redirects are not followed, so Merge can check the 302 and read its Location header
            // itself.
            request.AllowAutoRedirect = false;
            return (HttpWebResponse)request.GetResponse();
        }

        public static string Read(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static bool IsUp()
        {
            try
            {
                using (HttpWebResponse response = Get("/combo.axd"))
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // The signal goes to the bash process started above; the first wait only covers the
            // kill command, the second waits up to 30 s for the site to stop.
            Process.Start("kill", "-TERM " + _site.Id).WaitForExit();
            _site.WaitForExit(30000);
            // Only files named test-* are removed, including test-cache.js written by a test.
            foreach (string file in Directory.GetFiles(Web, "test-*", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture _site;

        public SiteTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Asks combo.axd, checks the redirect and gives the merged file that it points at.
        /// </summary>
        private static string Merge(string url, string extension)
        {
            using (HttpWebResponse response = SiteFixture.Get(url))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                // The Location must be a generated name of hex digits and dashes that ends in
                // ixderex-auto-gen and the requested extension.
                Assert.Matches("^/Scripts/AutoCreated/[0-9A-F-]+ixderex-auto-gen\\" + extension + "$", response.Headers["Location"]);
                return SiteFixture.Read(SiteFixture.Get(response.Headers["Location"]));
            }
        }

        [Fact]
        public void MergesJavaScriptOnceEachWithoutFilesOutsideScripts()
        {
            string merged = Merge("/combo.axd?/Scripts/test-a.js&/Scripts/test-b.js&/SCRIPTS/TEST-A.JS&/test-secret.js", ".js");

            // A and B appear once each, each followed by \r\n, plus one more empty line; SECRET
            // never appears.
            Assert.Equal("A\r\nB\r\n\r\n", merged);
        }

        [Fact]
        public void MergesCssAndWithContentTypeOnlyCss()
        {
            Assert.Equal("a{}\r\nb{}\r\n", Merge("/combo.axd?/Styles/test-a.css&/Styles/test-b.css", ".css"));
            // With contentType=text/css the .js item is left out.
            Assert.Equal("a{}\r\n", Merge("/combo.axd?/Styles/test-a.css&/Scripts/test-a.js&contentType=text/css", ".css"));
        }

        [Fact]
        public void MergesRemoteItemsCutAt6KB()
        {
            Assert.Equal("B\r\n", Merge("/combo.axd?" + SiteFixture.Site + "/Scripts/test-b.js", ".js"));

            string merged = Merge("/combo.axd?" + SiteFixture.Site + "/Scripts/test-big.js", ".js");

            // The last two characters are the \r\n; the z's before it must number from 1 to
            // MAX_SINGLE_REMOTE_FILE_SIZE.
            Assert.InRange(merged.Length - 2, 1, ComboHelper.MAX_SINGLE_REMOTE_FILE_SIZE);
            Assert.Equal(new string('z', merged.Length - 2) + "\r\n", merged);

            merged = Merge("/combo.axd?" + SiteFixture.Site + "/Scripts/test-c.js&" + SiteFixture.Site + "/Scripts/test-d.js", ".js");

            // Both 4000-character remote files arrive whole, so the cut applies to each item and
            // not to their sum.
            Assert.Equal(new string('c', 4000) + "\r\n" + new string('d', 4000) + "\r\n", merged);
        }

        [Fact]
        public void MergeStopsAt6MB()
        {
            // There is no trailing \r\n: the output stops at exactly MAX_MERGE_FILE_SIZE
            // characters of the one file.
            Assert.Equal(new string('m', ComboHelper.MAX_MERGE_FILE_SIZE), Merge("/combo.axd?/Scripts/test-6mb.js", ".js"));
        }

        [Fact]
        public void RepeatedRequestIsRedirectedToTheFileMadeTheFirstTime()
        {
            _site.Write("Scripts/test-cache.js", "1");
            Assert.Equal("1\r\n", Merge("/combo.axd?/Scripts/test-cache.js", ".js"));

            _site.Write("Scripts/test-cache.js", "2");
            // After the source is rewritten, the same query still gets "1", so the file made the
            // first time is reused rather than rebuilt.
            Assert.Equal("1\r\n", Merge("/combo.axd?/Scripts/test-cache.js", ".js"));
        }

        [Fact]
        public void EncodedComboUrlGivesTheSameMerge()
        {
            // The encoded URL carries no '&', yet the site merges the same two files.
            Assert.Equal("A\r\nB\r\n", Merge(ComboHelper.EncodeComboUrl("/combo.axd", "/Scripts/test-a.js&/Scripts/test-b.js"), ".js"));
        }

        [Fact]
        public void EmptyQueryAnswersNothing()
        {
            using (HttpWebResponse response = SiteFixture.Get("/combo.axd"))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // With no query, combo.axd answers 200 with an empty body, which IsUp relies on to
                // tell that the site is running.
                Assert.Equal(string.Empty, SiteFixture.Read(response));
            }
        }
    }
}
