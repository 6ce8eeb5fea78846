using System.IO;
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
            http.OnReceiveData += (sender, e) => received += (long)e.ByteRecv;
            http.OnHttpDone += (sender, e) => done.Set();
            http.OnHttpError += (sender, e) => done.Set();
            http.StartDownload();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(3000, total);
            Assert.Equal(3000, received);
            Assert.Equal(Path.Combine(folder, "PLAIN.XML.jdw"), http.FullFileName.Replace("\\", "/").Replace("//", "/"));
            Assert.Equal(content, File.ReadAllText(Path.Combine(folder, "PLAIN.XML.jdw")));

            HttpDownAsyn missing = new HttpDownAsyn();
            missing.URL = Para.GLEX_XMLURL + "/MISSING.XML";
            missing.DownloadPath = folder;
            string error = null;
            ManualResetEvent failed = new ManualResetEvent(false);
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
    }
}
