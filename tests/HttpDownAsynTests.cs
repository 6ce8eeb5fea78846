/*
 * Drives HttpDownAsyn through its events: a test sets URL and DownloadPath, subscribes handlers,
 * calls StartDownload, and blocks on a ManualResetEvent that OnHttpDone or OnHttpError sets, with
 * a 10-second limit. Files written to the working directory are fetched under Para.GLEX_XMLURL and
 * saved in a temp folder under the URL's file name plus ".jdw". Besides a full download, the tests
 * cover a 404, a byte range, StopDownload called from inside a read, and RequestTimeout against a
 * listener that never replies.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolvoRio.Online_Service.Application_Setting.Web_Service;
using Xunit;

namespace SolvoRio.Online_Service.Webservice_Controller.Tests
{
    public class HttpDownAsynTests
    {
        [Fact]
        public void StartDownload_WritesTheFileAndReportsIt()
        {
            // The program's folder is the host's XML folder.
            string content = new string('x', 3000);
            // The content is 3000 ASCII characters, so its byte count equals its length and both
            // the header total and the summed chunks must come to 3000.
            File.WriteAllText("PLAIN.XML", content);
            string folder = Path.Combine(Path.GetTempPath(), "HttpDownAsynTests");
            Directory.CreateDirectory(folder);

            HttpDownAsyn http = new HttpDownAsyn();
            http.URL = Para.GLEX_XMLURL + "/PLAIN.XML";
            http.DownloadPath = folder;
            long total = 0;
            long received = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            http.OnReceiveHttpResponse += (sender, e) => total = e.TotalContentLen;
            // Chunks are added up, so 3000 holds only if every chunk is reported once and none
            // overlap.
            http.OnReceiveData += (sender, e) => received += (long)e.ByteRecv;
            http.OnHttpDone += (sender, e) => done.Set();
            // An error also ends the wait, so a failure shows up in the asserts below instead of
            // as a 10-second timeout.
            http.OnHttpError += (sender, e) => done.Set();
            http.StartDownload();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(3000, total);
            Assert.Equal(3000, received);
            // Slashes are normalised so a path built with backslashes or a doubled separator still
            // matches Path.Combine.
            Assert.Equal(Path.Combine(folder, "PLAIN.XML.jdw"), http.FullFileName.Replace("\\", "/").Replace("//", "/"));
            Assert.Equal(content, File.ReadAllText(Path.Combine(folder, "PLAIN.XML.jdw")));

            HttpDownAsyn missing = new HttpDownAsyn();
            missing.URL = Para.GLEX_XMLURL + "/MISSING.XML";
            missing.DownloadPath = folder;
            string error = null;
            ManualResetEvent failed = new ManualResetEvent(false);
            // A download that wrongly succeeds also ends the wait; error stays null and the
            // Contains below fails.
            missing.OnHttpDone += (sender, e) => failed.Set();
            missing.OnHttpError += (sender, e) =>
            {
                error = e.SockMsg;
                failed.Set();
            };
            missing.StartDownload();
            Assert.True(failed.WaitOne(10000));
            Assert.Contains("404", error);
        }

        [Fact]
        public void StartDownload_OfARange_WritesJustThoseBytes()
        {
            // Numbers 000 to 999, three digits each, make 3000 characters in which every offset is
            // distinct. SetRange(1000, 1999) is inclusive, so exactly 1000 bytes are expected,
            // starting at the middle digit of 333.
            string content = string.Concat(Enumerable.Range(0, 1000).Select(i => i.ToString("000")));
            File.WriteAllText("RANGE.XML", content);
            string folder = Path.Combine(Path.GetTempPath(), "HttpDownAsynTests");
            Directory.CreateDirectory(folder);

            HttpDownAsyn http = new HttpDownAsyn();
            http.URL = Para.GLEX_XMLURL + "/RANGE.XML";
            http.DownloadPath = folder;
            http.SetRange(1000, 1999);
            HttpEventArgs response = null;
            ManualResetEvent done = new ManualResetEvent(false);
            http.OnReceiveHttpResponse += (sender, e) => response = e;
            http.OnHttpDone += (sender, e) => done.Set();
            http.OnHttpError += (sender, e) => done.Set();
            http.StartDownload();
            Assert.True(done.WaitOne(10000));
            // With a range, canResume is reported and TotalContentLen still gives the full 3000,
            // not the 1000 bytes sent.
            Assert.True(response.canResume);
            Assert.Equal(3000, response.TotalContentLen);
            Assert.Equal(content.Substring(1000, 1000), File.ReadAllText(Path.Combine(folder, "RANGE.XML.jdw")));
        }

        [Fact]
        public void StopDownload_DuringARead_EndsTheDownloadQuietly()
        {
            File.WriteAllText("LARGE.XML", new string('x', 10000));
            HttpDownAsyn http = new HttpDownAsyn();
            http.URL = Para.GLEX_XMLURL + "/LARGE.XML";
            http.DownloadPath = Path.GetTempPath();
            int chunks = 0;
            bool ended = false;
            ManualResetEvent stopped = new ManualResetEvent(false);
            // Stopping from inside the first chunk must end the transfer with no further chunks
            // and with neither OnHttpDone nor OnHttpError.
            http.OnReceiveData += (sender, e) =>
            {
                chunks++;
                http.StopDownload();
                stopped.Set();
            };
            http.OnHttpDone += (sender, e) => ended = true;
            http.OnHttpError += (sender, e) => ended = true;
            http.StartDownload();
            Assert.True(stopped.WaitOne(10000));
            // The pause leaves time for any late chunk or end event before the counts are checked.
            Thread.Sleep(1000);
            Assert.Equal(1, chunks);
            Assert.False(ended);
        }

        [Fact]
        public void StartDownload_EndsAtTheTimeout_WhenNoResponseComes()
        {
            // Port 0 takes any free port. The listener is started but never accepts or reads, so
            // the request gets no answer and only the 1000 ms RequestTimeout can end it.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                HttpDownAsyn http = new HttpDownAsyn();
                http.URL = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/SILENT.XML";
                http.DownloadPath = Path.GetTempPath();
                http.RequestTimeout = 1000;
                ManualResetEvent timedOut = new ManualResetEvent(false);
                http.OnHttpError += (sender, e) =>
                {
                    // As Download does on an error.
                    http.StopDownload();
                    // Only the timeout message sets the event, so any other error leaves WaitOne
                    // to fail after 10 seconds.
                    if (e.SockMsg == "Time out waiting for response.") timedOut.Set();
                };
                http.StartDownload();
                Assert.True(timedOut.WaitOne(10000));
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion throws.
                silent.Stop();
            }
        }
    }
}
