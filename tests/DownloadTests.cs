/*
 * Exercises the Download calls and checks the rows they return. Most tests clear and fill the
 * tables with SQL passed to Host.Sql, set the static GlobalParameter values, and call once per
 * download method. Each check compares one column of a result table as an ordered list, so row
 * order is part of what is checked. xUnit runs the tests of one class one after another, and
 * static values set by one test stay for the next, so a test that depends on them sets them
 * itself. The last three tests cover aborting a call, the XML progress events and an unreachable
 * host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolvoRio.Library_Resources;
using SolvoRio.Online_Service.Application_Setting.Web_Service;
using SolvoRio.Online_Service.Webservice_Controller.Classes;
using Xunit;

namespace SolvoRio.Online_Service.Webservice_Controller.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Passed as the download method of each call; a test that loops over both expects the
        /// Dataset path and the XML path to yield the same rows.
        /// </summary>
        static readonly string[] Methods = { "Dataset", "XML" };

        [Fact]
        public void ForumContent_OfThisClient()
        {
            // Topic T1 and content X1 belong to online ID C001, T2 and X2 to C002, so a client
            // logged in as C001 should get back only T1 and X1 under the single category C1.
            Host.Sql("DELETE FROM CATEGORY; DELETE FROM MAIN_TOPIC; DELETE FROM TOPIC_CONTENT;" +
                "INSERT INTO CATEGORY VALUES ('C1', 'General');" +
                "INSERT INTO MAIN_TOPIC VALUES ('T1', 'C1', 'C001', 'Ours', '12/01/2026'), ('T2', 'C1', 'C002', 'Theirs', '12/02/2026');" +
                "INSERT INTO TOPIC_CONTENT VALUES ('X1', 'T1', 'C001', 'Hello', 'ANN', '12/01/2026', '12/01/2026'), ('X2', 'T2', 'C002', 'Hi', 'BOB', '12/02/2026', '12/02/2026')");
            // A logged-in user reads the topics of the client's online ID.
            GlobalParameter.UserID = "U1";
            GlobalParameter.OnlineID = "C001";
            foreach (string method in Methods)
            {
                DataSet dsRecord = new DataSet();
                string errmsg = "";
                Assert.True(new Download().GetForumContent(ref dsRecord, method, ref errmsg), errmsg);
                Assert.Equal(new[] { "C1" }, Host.Column(dsRecord.Tables["CATEGORY"], "CATID"));
                Assert.Equal(new[] { "T1" }, Host.Column(dsRecord.Tables["MAIN_TOPIC"], "TOPIC_ID"));
                // The expected text is the content padded with spaces, then the author and the
                // date, which appears as 01/12/2026 for the seeded '12/01/2026'; a change to the
                // padding or the date format breaks this check.
                Assert.Equal(new[] { "Hello      - by ANN at 01/12/2026" }, Host.Column(dsRecord.Tables["TOPIC_CONTENT"], "DISP_CONTENT"));
            }

            // The topics of all clients when no user is logged in, and all clients for the host.
            DataSet dsAll = new DataSet();
            string msg = "";
            // OnlineID is still C001 here, so it is the empty UserID alone that brings back X2 as
            // well.
            GlobalParameter.UserID = "";
            Assert.True(new Download().GetForumContent(ref dsAll, "Dataset", ref msg), msg);
            Assert.Equal(new[] { "X1", "X2" }, Host.Column(dsAll.Tables["TOPIC_CONTENT"], "CONTENT_ID"));
            GlobalParameter.UserID = "C001";
            foreach (string method in Methods)
            {
                DataSet dsHost = new DataSet();
                Assert.True(new Download().GetForumContent_Host(ref dsHost, method, ref msg), msg);
                Assert.Equal(new[] { "T1", "T2" }, Host.Column(dsHost.Tables["MAIN_TOPIC"], "TOPIC_ID"));
                Assert.Equal(new[] { "X1", "X2" }, Host.Column(dsHost.Tables["TOPIC_CONTENT"], "CONTENT_ID"));
            }
        }

        [Fact]
        public void IssueHeader_OfTheBranch_OrAllForTheHost()
        {
            // Issue 1 is branch B1's, issues 2 and 3 are B2's; response R1 answers issue 1 and R2
            // issue 2, and issue 3 has none.
            Host.Sql("DELETE FROM ISSUE_HEADER; DELETE FROM ISSUE_RESPONSE;" +
                "INSERT INTO ISSUE_HEADER VALUES (1, 'B1', 'Ours', 'NEW', '12/01/2026', NULL, NULL)," +
                " (2, 'B2', 'Theirs', 'CLOSED', '12/02/2026', NULL, NULL), (3, 'B2', 'Open', 'OPEN', '12/03/2026', NULL, NULL);" +
                "INSERT INTO ISSUE_RESPONSE VALUES ('R1', 1, 'B1', 'Seen'), ('R2', 2, 'B2', 'Done')");
            GlobalParameter.UserID = "U1";
            GlobalParameter.BranchID = "B1";
            foreach (string method in Methods)
            {
                foreach (string mode in new[] { "", "Host" })
                {
                    // The XML call copies the host's per-branch file in the program's folder, over
                    // the copy of the call before.
                    DataSet dsRecord = new DataSet();
                    string errmsg = "";
                    Assert.True(new Download().GetIssueHeader(ref dsRecord, method, ref errmsg, mode), errmsg);
                    DataTable header = dsRecord.Tables["ISSUE_HEADER"];
                    // In Host mode all three headers are expected newest ISSUEID first (3, 2, 1)
                    // while responses come as R1, R2; without it only B1's issue 1 and its
                    // response R1 remain.
                    Assert.Equal(mode == "Host" ? new[] { "3", "2", "1" } : new[] { "1" }, header.Rows.Cast<DataRow>().Select(r => r["ISSUEID"].ToString()));
                    Assert.Equal(mode == "Host" ? new[] { "R1", "R2" } : new[] { "R1" }, Host.Column(dsRecord.Tables["ISSUE_RESPONSE"], "RESPONSE_ID"));
                }
            }
        }

        [Fact]
        public void IssueHeader_Summary_KeepsTheIssuesStillOpen()
        {
            // Worked case: of issues 1 (B1, NEW), 2 (B2, CLOSED), 3 (B2, OPEN) and 4 (B1,
            // ATTENDED), the summary leaves out only the CLOSED one, giving 1, 3, 4 in Host mode
            // and 1, 4 for branch B1, in ascending order unlike the full header list.
            Host.Sql("DELETE FROM ISSUE_HEADER; INSERT INTO ISSUE_HEADER VALUES (1, 'B1', 'a', 'NEW', '12/01/2026', NULL, NULL)," +
                " (2, 'B2', 'b', 'CLOSED', '12/02/2026', NULL, NULL), (3, 'B2', 'c', 'OPEN', '12/03/2026', NULL, NULL), (4, 'B1', 'd', 'ATTENDED', '12/04/2026', NULL, NULL)");
            GlobalParameter.UserID = "U1";
            GlobalParameter.BranchID = "B1";
            DataSet dsRecord = new DataSet();
            string errmsg = "";
            Assert.True(new Download().GetIssueHeader_Summary(ref dsRecord, "Dataset", ref errmsg, "Host"), errmsg);
            Assert.Equal(new[] { "1", "3", "4" }, Host.Column(dsRecord.Tables[0], "ISSUEID"));
            Assert.True(new Download().GetIssueHeader_Summary(ref dsRecord, "Dataset", ref errmsg, ""), errmsg);
            Assert.Equal(new[] { "1", "4" }, Host.Column(dsRecord.Tables[0], "ISSUEID"));
            Assert.True(new Download().GetIssueHeader_Summary(ref dsRecord, "XML", ref errmsg, ""), errmsg);
            Assert.Equal(new[] { "1", "4" }, Host.Column(dsRecord.Tables["ISSUE_HEADER"], "ISSUEID"));
            Assert.True(new Download().GetIssueHeader_Summary(ref dsRecord, "XML", ref errmsg, "Host"), errmsg);
            Assert.Equal(new[] { "1", "3", "4" }, Host.Column(dsRecord.Tables["ISSUE_HEADER"], "ISSUEID"));
        }

        [Fact]
        public void KnowledgeBase_TypesKeysAndSolutions()
        {
            Host.Sql("DELETE FROM KNOWLEDGEBASE_TYPE; DELETE FROM KNOWLEDGEBASE; DELETE FROM SOLUTION;" +
                "INSERT INTO KNOWLEDGEBASE_TYPE VALUES ('01', 'How to'), ('02', 'Fault');" +
                "INSERT INTO KNOWLEDGEBASE VALUES ('printer', 'KB1'), ('login', 'KB3');" +
                "INSERT INTO SOLUTION VALUES ('S1', 'KB1', 'Restart the Printer')");
            foreach (string method in Methods)
            {
                DataSet dsRecord = new DataSet();
                string errmsg = "";
                Assert.True(new Download().GetKnowledgeBase_Type(ref dsRecord, method, ref errmsg), errmsg);
                Assert.Equal(new[] { "01", "02" }, Host.Column(dsRecord.Tables["KNOWLEDGEBASE_TYPE"], "KB_TYPE"));
                Assert.True(new Download().GetKnowledgeBase_Full(ref dsRecord, method, ref errmsg), errmsg);
                // The keys were seeded printer first, yet login is expected first, so the result
                // is expected in key order.
                Assert.Equal(new[] { "login", "printer" }, Host.Column(dsRecord.Tables["KNOWLEDGEBASE"], "KB_KEY"));
                Assert.True(new Download().GetKnowledgeBase_Solution(ref dsRecord, method, ref errmsg), errmsg);
                Assert.Equal(new[] { "Restart the Printer" }, Host.Column(dsRecord.Tables["SOLUTION"], "SOLUTION_TEXT"));
            }
        }

        /// <summary>
        /// Worked cases on the three seeded rows: type "00" and system "All" set no limit, so an
        /// empty keyword gives KB1 KB2 KB3; type "01" keeps KB1 and KB3, system "S2" keeps KB2 and
        /// KB3, and both together keep KB3. "Printer" and "printer" both match the titles, so the
        /// keyword ignores case.
        /// </summary>
        [Theory]
        [InlineData("printer", "All", "00", false, "KB1 KB2")]
        [InlineData("printer", "All", "00", true, "KB1")]
        [InlineData("Printer", "All", "02", false, "KB2")]
        [InlineData("Printer", "S1", "00", false, "KB1")]
        [InlineData("", "S2", "00", false, "KB2 KB3")]
        [InlineData("", "S2", "01", false, "KB3")]
        [InlineData("", "All", "01", false, "KB1 KB3")]
        [InlineData("", "All", "00", false, "KB1 KB2 KB3")]
        public void KnowledgeBase_Search(string sKeywords, string sSystemID, string sType, bool SearchContent, string expected)
        {
            // KB2 has the keyword only in its title and KB1 in title and content, so with
            // SearchContent the keyword is expected to be sought in the content, leaving KB1
            // alone.
            Host.Sql("DELETE FROM KNOWLEDGEBASE_INFO; INSERT INTO KNOWLEDGEBASE_INFO VALUES" +
                " ('KB1', 'Printer offline', 'Restart the Printer', '01', 'S1')," +
                " ('KB2', 'Printer jam', 'Open the tray', '02', 'S2'), ('KB3', 'Login fails', 'Reset the password', '01', 'S2')");
            foreach (string method in Methods)
            {
                DataSet dsRecord = new DataSet();
                string errmsg = "";
                Assert.True(new Download().GetKnowledgeBase(ref dsRecord, method, sKeywords, sSystemID, sType, SearchContent, ref errmsg), errmsg);
                Assert.Equal(expected, string.Join(" ", Host.Column(dsRecord.Tables["KNOWLEDGEBASE_INFO"], "KB_ID")));
            }
        }

        [Fact]
        public void Announcements_NotExpired_RecordTheIP()
        {
            // A2 has expired, A3 is for another source, and ONLINE_USER holds one row C001 with no
            // IP yet; GetAnnouncementContent is expected to skip A2 but keep A3.
            Host.Sql("DELETE FROM ANNOUNCEMENT; DELETE FROM ONLINE_USER; INSERT INTO ONLINE_USER VALUES ('C001', NULL);" +
                "INSERT INTO ANNOUNCEMENT VALUES ('A1', 'Ours', 'TEST', now() + interval '30 days', now())," +
                " ('A2', 'Expired', 'TEST', now() - interval '1 day', now()), ('A3', 'Other program', 'OTHER', now() + interval '1 day', now())");
            foreach (string method in Methods)
            {
                // Set with spaces around it on each pass, since the call is expected to trim the
                // value in place, as checked below, and the XML pass needs the untrimmed value
                // again.
                GlobalParameter.OnlineID = " C001 ";
                DataSet dsRecord = new DataSet();
                string errmsg = "";
                Assert.True(new Download().GetAnnouncementContent(ref dsRecord, method, ref errmsg), errmsg);
                Assert.Equal(new[] { "A1", "A3" }, Host.Column(dsRecord.Tables["ANNOUNCEMENT"], "ANN_ID"));
                Assert.Equal("C001", GlobalParameter.OnlineID);
                // An IP_ADDRESS still NULL reads as DBNull, whose ToString is empty, so this
                // checks that the call wrote an address; the UPDATE after it makes the XML pass
                // write one again.
                Assert.NotEqual("", Host.Query("SELECT * FROM ONLINE_USER").Rows[0]["IP_ADDRESS"].ToString());
                Host.Sql("UPDATE ONLINE_USER SET IP_ADDRESS = NULL");
            }
        }

        [Fact]
        public void Announcements_OfThisSource_RecordTheIPOfAnOnlineID()
        {
            // A row with an empty ONLINE_ID is seeded so that an empty GlobalParameter.OnlineID
            // would match it if an address were written for it; the check below expects it to stay
            // NULL.
            Host.Sql("DELETE FROM ANNOUNCEMENT; DELETE FROM ONLINE_USER; INSERT INTO ONLINE_USER VALUES ('', NULL), ('C001', NULL);" +
                "INSERT INTO ANNOUNCEMENT VALUES ('A1', 'Ours', 'TEST', now() + interval '30 days', now())," +
                " ('A2', 'Expired', 'TEST', now() - interval '1 day', now()), ('A3', 'Other program', 'OTHER', now() + interval '1 day', now())");
            foreach (string onlineID in new[] { "", "C001" })
            {
                GlobalParameter.OnlineID = onlineID;
                foreach (string method in Methods)
                {
                    DataSet dsRecord = new DataSet();
                    string errmsg = "";
                    Assert.True(new Download().GetAnnouncementContent_Main(ref dsRecord, method, ref errmsg), errmsg);
                    // Only A1, unexpired and of source TEST, is expected: unlike
                    // GetAnnouncementContent, this call drops A3 of source OTHER.
                    Assert.Equal(new[] { "A1" }, Host.Column(dsRecord.Tables["ANNOUNCEMENT"], "ANN_ID"));
                }
                Assert.Equal(onlineID == "" ? new string[0] : new[] { "C001" },
                    Host.Column(Host.Query("SELECT * FROM ONLINE_USER WHERE IP_ADDRESS IS NOT NULL"), "ONLINE_ID"));
            }
        }

        [Fact]
        public void LatestNews_NotExpired_OfThisSource_OrOfAGroup()
        {
            // N1 is current and N2 expired, both in group G1 with source TEST; N3 is current in
            // group G2 with source OTHER.
            Host.Sql("DELETE FROM LATEST_NEWS; INSERT INTO LATEST_NEWS VALUES" +
                " ('N1', 'Ours', 'G1', 'TEST', now() + interval '30 days', now()), ('N2', 'Expired', 'G1', 'TEST', now() - interval '1 day', now())," +
                " ('N3', 'Other program', 'G2', 'OTHER', now() + interval '1 day', now())");
            foreach (string method in Methods)
            {
                DataSet dsRecord = new DataSet();
                string errmsg = "";
                // Expected: the general call keeps the unexpired N1 and N3, the _Main call narrows
                // that to N1 of source TEST, and the private call for group G1 gives N1 and N2,
                // expired N2 included.
                Assert.True(new Download().GetLatestNewsContent(ref dsRecord, method, ref errmsg), errmsg);
                Assert.Equal("N1 N3", string.Join(" ", Host.Column(dsRecord.Tables["LATEST_NEWS"], "NEWS_ID")));
                Assert.True(new Download().GetLatestNewsContent_Main(ref dsRecord, method, ref errmsg), errmsg);
                Assert.Equal("N1", string.Join(" ", Host.Column(dsRecord.Tables["LATEST_NEWS"], "NEWS_ID")));
                Assert.True(new Download().GetPrivateLatestNewsContent(ref dsRecord, method, ref errmsg, "G1"), errmsg);
                Assert.Equal("N1 N2", string.Join(" ", Host.Column(dsRecord.Tables["LATEST_NEWS"], "NEWS_ID")));
            }
        }

        [Fact]
        public void TableCode_WithoutSave()
        {
            Host.Sql("DELETE FROM COUNTRY; INSERT INTO COUNTRY VALUES ('MY', 'Malaysia'), ('SG', 'Singapore')");
            foreach (string method in Methods)
            {
                DataSet dsRecord = new DataSet();
                string errmsg = "";
                // The table name is passed in mixed case and the filter as a whole WHERE clause;
                // the result is expected in a table named COUNTRY holding only SG's row.
                Assert.True(new Download().GetTableCodeWithoutSave(ref dsRecord, "Country", method, "WHERE COUNTRY_CODE = 'SG'", ref errmsg), errmsg);
                Assert.Equal(new[] { "Singapore" }, Host.Column(dsRecord.Tables["COUNTRY"], "COUNTRY_NAME"));
            }
        }

        [Fact]
        public void Abort_EndsTheCallInProgress()
        {
            // Bound to port 0, the listener gets a free port from the system and never accepts, so
            // the call connects but waits for a reply that never comes.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                Download download = new Download();
                download.websvr.Url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/ServiceSP.asmx";
                Exception thrown = null;
                Thread call = new Thread(() =>
                {
                    try
                    {
                        DataSet dsRecord = new DataSet();
                        string errmsg = "";
                        download.GetKnowledgeBase_Type(ref dsRecord, "Dataset", ref errmsg);
                    }
                    catch (Exception ex)
                    {
                        thrown = ex;
                    }
                });
                call.Start();
                // The pause lets the call reach its wait for the reply; the thread must still be
                // running for the abort below to be what ends it.
                Thread.Sleep(1000);
                Assert.True(call.IsAlive);
                // Called from another thread, this is expected to end the call within ten seconds
                // with a WebException whose status is RequestCanceled, which the thread caught
                // into thrown.
                download.Abort_Webservice();
                Assert.True(call.Join(10000));
                Assert.Equal(WebExceptionStatus.RequestCanceled, Assert.IsType<WebException>(thrown).Status);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void XmlDownload_ReportsItsProgress()
        {
            Host.Sql("DELETE FROM KNOWLEDGEBASE_TYPE; INSERT INTO KNOWLEDGEBASE_TYPE VALUES ('01', 'How to')");
            List<string> events = new List<string>();
            Download download = new Download();
            // Every event is recorded in order, but only the first and the last two are checked,
            // so any number of progress percentages in between is allowed.
            download.OnHttpFileStartDownloadEvent += name => events.Add("start " + name);
            download.OnHttpReceiveFileEvent += percent => events.Add("percent " + percent);
            download.OnHttpFileDownloadedEvent += name => events.Add("done " + name);
            download.OnHttpErroMessageEvent += message => events.Add("error " + message);
            DataSet dsRecord = new DataSet();
            string errmsg = "";
            Assert.True(download.GetKnowledgeBase_Type(ref dsRecord, "XML", ref errmsg), errmsg);
            Assert.Equal("start KNOWLEDGEBASE_TYPE.xml", events.First());
            Assert.Equal(new[] { "percent 100", "done KNOWLEDGEBASE_TYPE.xml" }, events.Skip(events.Count - 2));

            // The host's XML folder can't be reached: the error event, and the call fails with it.
            string xmlUrl = Para.GLEX_XMLURL;
            Para.GLEX_XMLURL = "http://127.0.0.1:9/XML";
            try
            {
                Download failing = new Download();
                string error = null;
                bool passed = true;
                failing.OnHttpErroMessageEvent += message => error = message;
                // A background thread with a 20-second Join makes a download that never ends fail
                // the test instead of stalling the run; errmsg is captured by the lambda, so the
                // text the call writes into it is seen here after Join.
                Thread call = new Thread(() => passed = failing.GetKnowledgeBase_Type(ref dsRecord, "XML", ref errmsg)) { IsBackground = true };
                call.Start();
                Assert.True(call.Join(20000));
                Assert.False(passed);
                // The call is expected to return false and to put into errmsg the same text it
                // raised through OnHttpErroMessageEvent.
                Assert.Equal(error, errmsg);
            }
            finally
            {
                Para.GLEX_XMLURL = xmlUrl;
            }
        }

        [Fact]
        public void UnreachableHost_IsReportedOrLetThrough()
        {
            Download download = new Download();
            download.websvr.Url = Host.Unreachable;
            DataSet dsRecord = new DataSet();
            string errmsg = "";
            // With the host unreachable, the XML call is expected to report the failure by
            // returning false with a message, whereas the Dataset call to GetKnowledgeBase_Type
            // lets the WebException through.
            Assert.False(download.GetTableCodeWithoutSave(ref dsRecord, "Country", "XML", "", ref errmsg));
            Assert.NotEqual("", errmsg);
            Assert.Throws<WebException>(() => download.GetKnowledgeBase_Type(ref dsRecord, "Dataset", ref errmsg));
        }
    }
}
