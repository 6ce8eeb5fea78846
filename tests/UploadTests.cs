/*
 * Exercises Upload against the host: each test seeds tables through Host.Sql, calls an Upload
 * method, and reads the result back with Host.Query. GlobalParameter.UserID and Para.UPLOAD are
 * static, so their values carry from one test to the next. Tests run one at a time under the
 * assembly's CollectionBehavior, and Para.UPLOAD is restored in a finally block. The last test
 * points websvr at an address with no listener and expects each method to return false with a
 * message.
 */
using System;
using System.Data;
using SolvoRio.Library_Resources;
using SolvoRio.Online_Service.Application_Setting.Web_Service;
using SolvoRio.Online_Service.Webservice_Controller.Classes;
using Xunit;

namespace SolvoRio.Online_Service.Webservice_Controller.Tests
{
    public class UploadTests
    {
        [Fact]
        public void UploadRecord_SavesTheChangedRecordsOnTheHost()
        {
            Host.Sql("DELETE FROM TOPIC_CONTENT; INSERT INTO TOPIC_CONTENT VALUES ('X1', 'T1', 'C001', 'Hello', 'ANN', '12/01/2026', '12/01/2026')");
            // UserID is static and another test sets it, so it is reset before GetForumContent
            // reads the forum.
            GlobalParameter.UserID = "";
            DataSet dsRecord = new DataSet();
            string errmsg = "";
            Assert.True(new Download().GetForumContent(ref dsRecord, "Dataset", ref errmsg), errmsg);
            DataTable content = dsRecord.Tables["TOPIC_CONTENT"];
            // One row is edited and one is added, so the upload must carry both an update and an
            // insert.
            content.Rows[0]["TCONTENT"] = "Hello again";
            DataRow reply = content.NewRow();
            reply["CONTENT_ID"] = "X2";
            reply["TCONTENT"] = "A reply";
            reply["CREATED_DATE"] = new DateTime(2026, 12, 2);
            content.Rows.Add(reply);

            Upload upload = new Upload();
            // In "Dataset" mode this set is refused; only the "XML" call below is expected to save
            // it.
            Assert.False(upload.UploadRecord(dsRecord, "Dataset", ref errmsg, "", false));
            // The host's table has no DISP_CONTENT: the XML upload leaves it out.
            Assert.True(upload.UploadRecord(dsRecord, "XML", ref errmsg, "", false), errmsg);
            // The caller's table is left without DISP_CONTENT after the upload.
            Assert.False(content.Columns.Contains("DISP_CONTENT"));
            DataTable saved = Host.Query("SELECT * FROM TOPIC_CONTENT ORDER BY CONTENT_ID");
            Assert.Equal(new[] { "Hello again", "A reply" }, new[] { saved.Rows[0]["TCONTENT"], saved.Rows[1]["TCONTENT"] });
            // CREATED_DATE comes back as a DateTime equal to the one set on the new row, so the
            // date survives the round trip.
            Assert.Equal(new DateTime(2026, 12, 2), saved.Rows[1]["CREATED_DATE"]);

            string uploadAddress = Para.UPLOAD;
            // The address is changed only inside the try, and the finally restores it because
            // later tests read the same static.
            Para.UPLOAD = "http://127.0.0.1:9/Upload.aspx";
            try
            {
                errmsg = "";
                Assert.False(upload.UploadRecord(dsRecord, "XML", ref errmsg, "", false));
                Assert.NotEqual("", errmsg);
            }
            finally
            {
                Para.UPLOAD = uploadAddress;
            }
        }

        [Fact]
        public void UploadDownloaded_MarksTheRecordsOnTheHost()
        {
            Host.Sql("DELETE FROM DOWNLOAD_STATUS");
            DataTable messages = new DataTable();
            messages.Columns.Add("ID");
            messages.Columns.Add("REGISTER_USER");
            messages.Rows.Add("M1", "U1");
            DataSet dsDownloaded = new DataSet();
            string errmsg = "";
            // For MESSAGE, DOC_NO comes from ID, and this table has only ID and REGISTER_USER.
            Assert.True(new General().AddDownloadStatus(messages.Rows[0], ref dsDownloaded, "MESSAGE", ref errmsg), errmsg);
            Upload upload = new Upload();
            Assert.True(upload.UploadDownloaded(dsDownloaded, "Dataset", ref errmsg, ""), errmsg);
            DataRow marked = Host.Query("SELECT * FROM DOWNLOAD_STATUS").Rows[0];
            Assert.Equal(new object[] { "M1", "U1", "MESSAGE" }, new[] { marked["DOC_NO"], marked["REGISTER_USER"], marked["DOC_TABLE"] });

            // A record of an unknown module has no DOC_NO, and the host refuses it.
            Assert.True(new General().AddDownloadStatus(messages.Rows[0], ref dsDownloaded, "OTHER", ref errmsg), errmsg);
            Assert.False(upload.UploadDownloaded(dsDownloaded, "Dataset", ref errmsg, ""));
            Assert.Contains("doc_no", errmsg);
        }

        [Fact]
        public void UpdateIssueReporting_SetsStatusClosingDateAndAssignee()
        {
            // Two NEW issues are seeded, so the check on ISSUEID 8 shows the update touched only
            // ISSUEID 7.
            Host.Sql("DELETE FROM ISSUE_HEADER; INSERT INTO ISSUE_HEADER VALUES (7, 'B1', 'Bug', 'NEW', '12/01/2026', NULL, NULL), (8, 'B1', 'Other', 'NEW', '12/01/2026', NULL, NULL)");
            // An apostrophe in both the user ID and the status checks that quoted text reaches the
            // host intact.
            GlobalParameter.UserID = "O'NEIL";
            string errmsg = "";
            Assert.True(new Upload().UpdateIssueReporting("WON'T FIX", ref errmsg, 7), errmsg);
            DataTable issues = Host.Query("SELECT * FROM ISSUE_HEADER ORDER BY ISSUEID");
            // CLOSED_DATE is compared with DateTime.Today, so the update must store the current
            // date with no time part.
            Assert.Equal(new object[] { "WON'T FIX", DateTime.Today, "O'NEIL" }, new[] { issues.Rows[0]["STATUS"], issues.Rows[0]["CLOSED_DATE"], issues.Rows[0]["ASSIGNED_TO"] });
            Assert.Equal("NEW", issues.Rows[1]["STATUS"]);
        }

        [Fact]
        public void ExecuteNonQuery_RunsTheCommandOnTheHost()
        {
            Host.Sql("DELETE FROM COUNTRY");
            Upload upload = new Upload();
            string errMsg = "";
            Assert.True(upload.ExecuteNonQuery("INSERT INTO COUNTRY VALUES ('MY', 'Malaysia')", ref errMsg), errMsg);
            Assert.Equal(new[] { "Malaysia" }, Host.Column(Host.Query("SELECT * FROM COUNTRY"), "COUNTRY_NAME"));
            // The second insert reuses key MY, so the host rejects it, and its "duplicate key"
            // text must reach errMsg.
            Assert.False(upload.ExecuteNonQuery("INSERT INTO COUNTRY VALUES ('MY', 'Again')", ref errMsg));
            Assert.Contains("duplicate key", errMsg);
        }

        [Fact]
        public void UnreachableHost_IsReported()
        {
            Upload upload = new Upload();
            // Only this instance's websvr is redirected. Clearing errmsg before each call makes
            // each NotEqual test that call's own message, and UploadDownloaded must fail even
            // though its DOWNLOADED table is empty.
            upload.websvr.Url = Host.Unreachable;
            DataSet dsDownloaded = new DataSet();
            dsDownloaded.Tables.Add("DOWNLOADED");
            string errmsg = "";
            Assert.False(upload.UpdateIssueReporting("OPEN", ref errmsg, 1));
            Assert.NotEqual("", errmsg);
            errmsg = "";
            Assert.False(upload.ExecuteNonQuery("DELETE FROM COUNTRY", ref errmsg));
            Assert.NotEqual("", errmsg);
            errmsg = "";
            Assert.False(upload.UploadDownloaded(dsDownloaded, "Dataset", ref errmsg, ""));
            Assert.NotEqual("", errmsg);
        }
    }
}
