/*
 * Runs the TestConnection form end to end: it seeds COUNTRY on the host, shows the form, presses
 * its buttons with PerformClick, and pumps the message loop until the status list holds the
 * expected number of lines. A first run succeeds and writes XML/Country.xml. A second run fails
 * after the form's private Download object is pointed at Host.Unreachable through reflection. Exit
 * must dispose the form.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolvoRio.Online_Service.Webservice_Controller.Classes;
using Xunit;

namespace SolvoRio.Online_Service.Webservice_Controller.Tests
{
    public class TestConnectionTests
    {
        [Fact]
        public void TestNow_WritesTheHostStatus_AndExitCloses()
        {
            Host.Sql("DELETE FROM COUNTRY; INSERT INTO COUNTRY VALUES ('MY', 'Malaysia')");
            // Deleting the file first proves the Country.xml checked below was written by this
            // run.
            File.Delete("XML/Country.xml");
            TestConnection form = new TestConnection();
            form.Show();
            Click(form, "butTest");
            // The window stays live: the click returns while the test goes on.
            Assert.DoesNotContain("Connection Test Ended", Lines(form));
            WaitForTheEnd(form, 5);
            Assert.Equal(new[] { "Connection Test Started", "Establishing Connection...", "Connection Established.", "Connection to Host Status : OK", "Connection Test Ended" }, Lines(form));
            Assert.Contains("Malaysia", File.ReadAllText("XML/Country.xml"));

            // The host stops answering.
            ((Download)typeof(TestConnection).GetField("DORVORIO_Download", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).websvr.Url = Host.Unreachable;
            Click(form, "butTest");
            WaitForTheEnd(form, 10);
            // The list keeps the first run's five lines, and the second run adds "Started" and
            // "Establishing" first, so the skip of 7 lands on the lines that report the failure.
            Assert.Equal(new[] { "Connection Failed.", "Connection to Host Status : Failed", "Connection Test Ended" }, Lines(form).Skip(7));

            Click(form, "butExit");
            Assert.True(form.IsDisposed);
        }

        static void WaitForTheEnd(Form form, int lines)
        {
            // This waits up to 200 × 50 ms, about 10 seconds. DoEvents lets the form's UI thread
            // add lines. On timeout it returns without failing, and the Equal that follows reports
            // the shortfall.
            for (int i = 0; i < 200 && Lines(form).Length < lines; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        static void Click(Form form, string name)
        {
            ((Button)form.Controls.Find(name, true)[0]).PerformClick();
        }

        /// <summary>
        /// The status lines, each after its "[time]  " stamp.
        /// </summary>
        static string[] Lines(Form form)
        {
            ListBox status = (ListBox)form.Controls.Find("listBox1", true)[0];
            return status.Items.Cast<object>().Select(item => item.ToString()).Select(line =>
            {
                // Every line must carry a bracketed stamp followed by two spaces; only the text
                // after it is returned, so times never affect comparisons.
                Assert.Matches(@"^\[[^\]]+\]  ", line);
                return line.Substring(line.IndexOf("]  ") + 3);
            }).ToArray();
        }
    }
}
