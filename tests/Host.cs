using System.Data;
using System.Linq;
using SolvoRio.Online_Service.Webservice_Controller.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolvoRio.Online_Service.Webservice_Controller.Tests
{
    /// <summary>
    /// Puts rows on the stand-in host and reads them back through the service.
    /// </summary>
    static class Host
    {
        /// <summary>
        /// A ServiceSP address where nothing listens.
        /// </summary>
        public const string Unreachable = "http://127.0.0.1:9/ServiceSP.asmx";

        public static void Sql(string sql)
        {
            string errmsg = "";
            Assert.True(new Upload().ExecuteNonQuery(sql, ref errmsg), errmsg);
        }

        public static DataTable Query(string sql)
        {
            DataSet dsRecord = new DataSet();
            string errmsg = "";
            Assert.True(new ServiceSP().GetSysDBDataInDataset(ref dsRecord, sql, "QUERY", ref errmsg), errmsg);
            return dsRecord.Tables[0];
        }

        /// <summary>
        /// The values of one column, sorted.
        /// </summary>
        public static string[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).OrderBy(value => value).ToArray();
        }
    }
}
