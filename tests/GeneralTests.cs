/*
 * Checks how General turns one source row into rows of a RESPONSE or DOWNLOADED table inside a
 * DataSet passed by ref, and how the document-number column it reads depends on the module code.
 * Document() supplies a fresh one-row source, Fields() pulls chosen columns in order so a whole
 * row can be compared as one array, and each call's errmsg doubles as the assertion message when
 * it returns false.
 */
using System.Data;
using SolvoRio.Online_Service.Webservice_Controller.Classes;
using Xunit;

namespace SolvoRio.Online_Service.Webservice_Controller.Tests
{
    public class GeneralTests
    {
        /// <summary>
        /// A new table is built on each call so no test sees a row another test changed. Each value
        /// names its column (I1 under INV_NO, S1 under SI_REF_NO, K1 under PARENT_KEY), so an
        /// assertion shows which column a field came from.
        /// </summary>
        static DataRow Document()
        {
            DataTable documents = new DataTable();
            foreach (string column in new[] { "INV_NO", "SI_REF_NO", "PACKLIST_NO", "ID", "PARENT_KEY", "REGISTER_USER", "FORWARDING_AGENT" })
            {
                documents.Columns.Add(column);
            }
            documents.Rows.Add("I1", "S1", "P1", "M1", "K1", "U1", "F1");
            return documents.Rows[0];
        }

        [Fact]
        public void AddResponse_BuildsTheAvailabilityRows()
        {
            DataSet dsResponse = new DataSet();
            string errmsg = "";
            General general = new General();
            // All three calls share one DataSet that starts empty, so the first call must create
            // RESPONSE and the next two append to it; row order follows call order.
            Assert.True(general.AddResponse(Document(), ref dsResponse, "INV", "Avail", ref errmsg), errmsg);
            Assert.True(general.AddResponse(Document(), ref dsResponse, "SHI", "Not Avail", ref errmsg), errmsg);
            Assert.True(general.AddResponse(Document(), ref dsResponse, "PKL", "Downloaded", ref errmsg), errmsg);
            DataTable response = dsResponse.Tables["RESPONSE"];
            Assert.Equal(3, response.Rows.Count);
            // INV takes DOC_NO from INV_NO, and REGISTER_USER and FORWARDING_AGENT are copied
            // across unchanged.
            Assert.Equal(new object[] { "I1", "INV", "Avail", "U1", "F1" }, Fields(response.Rows[0], "DOC_NO", "DOC_TYPE", "STATUS", "REGISTER_USER", "FORWARDING_AGENT"));
            Assert.Equal(new object[] { "S1", "SHI", "Not Avail" }, Fields(response.Rows[1], "DOC_NO", "DOC_TYPE", "STATUS"));
            Assert.Equal(new object[] { "P1", "PKL", "Downloaded" }, Fields(response.Rows[2], "DOC_NO", "DOC_TYPE", "STATUS"));
            // UPDATED is set at call time, so only its being non-empty can be checked.
            Assert.NotEqual("", response.Rows[0]["UPDATED"]);
        }

        /// <summary>
        /// MESSAGE and RESPONSE both read ID, so both expect M1, while ATTACHMENT reads PARENT_KEY
        /// and expects K1.
        /// </summary>
        [Theory]
        [InlineData("INV", "I1")]
        [InlineData("SHI", "S1")]
        [InlineData("PKL", "P1")]
        [InlineData("MESSAGE", "M1")]
        [InlineData("RESPONSE", "M1")]
        [InlineData("ATTACHMENT", "K1")]
        public void AddDownloadStatus_TakesTheModulesDocumentNumber(string Module, string docNo)
        {
            DataSet dsDownloaded = new DataSet();
            string errmsg = "";
            Assert.True(new General().AddDownloadStatus(Document(), ref dsDownloaded, Module, ref errmsg), errmsg);
            Assert.Equal(new object[] { docNo, "U1", Module }, Fields(dsDownloaded.Tables["DOWNLOADED"].Rows[0], "DOC_NO", "REGISTER_USER", "TABLE"));
        }

        [Fact]
        public void AddResponseAndDownloadStatus_RefuseARowWithoutTheColumn()
        {
            // The row has INV_NO but no REGISTER_USER or SI_REF_NO, so each call fails on a
            // different missing column, and errmsg must name that column.
            DataTable invoices = new DataTable();
            invoices.Columns.Add("INV_NO");
            invoices.Rows.Add("I1");
            DataSet dsTarget = new DataSet();
            string errmsg = "";
            Assert.False(new General().AddResponse(invoices.Rows[0], ref dsTarget, "INV", "Avail", ref errmsg));
            Assert.Contains("REGISTER_USER", errmsg);
            // Cleared so the second Contains checks only the second call's message.
            errmsg = "";
            Assert.False(new General().AddDownloadStatus(invoices.Rows[0], ref dsTarget, "SHI", ref errmsg));
            Assert.Contains("SI_REF_NO", errmsg);
        }

        /// <summary>
        /// The values are returned as objects so Assert.Equal compares them element by element
        /// against object arrays; a column the row lacks makes the DataRow indexer throw.
        /// </summary>
        static object[] Fields(DataRow row, params string[] columns)
        {
            object[] values = new object[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                values[i] = row[columns[i]];
            }
            return values;
        }
    }
}
