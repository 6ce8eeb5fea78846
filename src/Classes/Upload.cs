/*
 * Sends changed records and SQL statements to a remote service and reports success as a bool, with
 * any error text handed back through a ref string. The XML path of UploadRecord writes the
 * DataSet, schema included, to a time-named file in an XML folder under the application base
 * directory. It then posts that file to the configured upload address, asks websvr to load it by
 * name and deletes the local copy. The other methods hand a table or SQL text straight to websvr.
 * All four methods catch every exception into the message and return the public lpass field, so
 * that field holds the last call's result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;

namespace SolvoRio.Online_Service.Webservice_Controller.Classes
{
    public class Upload
    {
        #region New Uploading Method

        #region Declaration
        public ServiceSP websvr = new ServiceSP();
        /// <summary>
        /// Each method sets this first and returns it, so after a call it equals that call's return
        /// value.
        /// </summary>
        public bool lpass = true;

        #endregion

        #region Constructor
        public Upload()
        {
        }

        #endregion

        /// <summary>
        /// Data Upload Method
        /// </summary>
        /// <param name="dsRecord">Updated Records' Dataset</param>
        /// <param name="Method">Upload Method, either dataset or XML</param>
        /// <param name="errmsg">Error Message</param>
        /// <returns>Success of Operation</returns>
        public bool UploadRecord(DataSet dsRecord, string Method, ref string errmsg, string filter, bool sync)
        {
            // Because this starts false, any Method but "XML", "Dataset" included, returns false;
            // only a successful load of the XML file turns it true.
            lpass = false;

            try
            {
                switch (Method)
                {
                    case "Dataset": //Online Method
                        lpass = false;
                        break;
                    case "XML": //For Slow Internet Connection, Uploading Via XML
                        //XML Without Disp_Content Column
                        if (dsRecord.Tables.Contains("TOPIC_CONTENT"))
                        {
                            // This changes the caller's own DataSet, so the table stays without
                            // DISP_CONTENT after the call, whether or not the upload succeeds.
                            if (dsRecord.Tables["TOPIC_CONTENT"].Columns.Contains("DISP_CONTENT"))
                            {
                                dsRecord.Tables["TOPIC_CONTENT"].Columns.Remove("DISP_CONTENT");
                            }
                        }                        

                        // The name is fourteen digits, from year down to second in local time,
                        // then .xml; two calls in the same second produce the same name.
                        string FileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";
                        // DirectoryInfo's ToString gives back the path it was made from, so
                        // XMLPath + FileName is the full file path; the trailing backslash
                        // separates the two.
                        DirectoryInfo XMLPath = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + @"XML\");
                        if (!System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"XML\"))
                        {
                            System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"XML\");
                        }
                        dsRecord.WriteXml((XMLPath + FileName), System.Data.XmlWriteMode.WriteSchema);

                        using (WebClient client = new WebClient())
                        {
                            // UploadFile blocks until the POST ends; if it throws, the catch below
                            // runs and the local file is not deleted.
                            client.UploadFile(Application_Setting.Web_Service.Para.UPLOAD, "POST", (XMLPath + FileName));
                        }

                        // Only the bare file name goes to the service, the same name the uploaded
                        // file carries.
                        if (websvr.SaveSysDBDatafromXMLFilter(FileName, ref errmsg, filter, sync))
                        {
                            lpass = true;
                        }

                        if (System.IO.File.Exists(XMLPath + FileName))
                        {
                            System.IO.File.Delete(XMLPath + FileName);
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                errmsg = ex.Message.ToString();
                lpass = false;
            }
            return lpass;
        }

        /// <summary>
        /// Update the record to downlaoded = true
        /// </summary>
        /// <param name="dsRecord">Updated Records' Dataset</param>
        /// <param name="Method">Upload Method, either dataset or XML</param>
        /// <param name="errmsg">Error Message</param>
        /// <returns>Success of Operation</returns>
        public bool UploadDownloaded(DataSet dsRecord, string Method, ref string errmsg, string filter)
        {
            // Because this starts true, a Method other than "Dataset" returns true without sending
            // anything.
            lpass = true;

            try
            {
                switch (Method)
                {
                    case "Dataset": //Online Method
                        // Only the DOWNLOADED table is sent; the rest of the DataSet is ignored.
                        if (!websvr.UpdateDownloadStatus(dsRecord.Tables["DOWNLOADED"], ref errmsg, filter))
                        {
                            lpass = false;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                errmsg = ex.Message.ToString();
                lpass = false;
            }
            return lpass;
        }

        /// <summary>
        /// Update the issue record tables 
        /// </summary>
        /// <param name="sStatus">New Issue Status</param>
        /// <param name="errmsg">Error Message</param>
        /// <param name="IssueID">Issue ID</param>
        /// <returns>Success of Operation</returns>
        public bool UpdateIssueReporting(string sStatus, ref string errmsg,int IssueID)
        {
            lpass = true;
            string strSQL = "";
            try
            {
                // The date is month/day/year with no leading zeros, in local time; for example,
                // month 3 and day 7 give "3/7/" followed by the four-digit year.
                string closedDate = DateTime.Now.Month.ToString() + "/" + DateTime.Now.Day.ToString() + "/" + DateTime.Now.Year.ToString();
                // Doubling each single quote keeps a quote in the text from ending the SQL string
                // literal, so it's becomes it''s; null becomes an empty string.
                string safeStatus = (sStatus ?? "").Replace("'", "''");
                string safeUser = (SolvoRio.Library_Resources.GlobalParameter.UserID ?? "").Replace("'", "''");
                strSQL = "UPDATE ISSUE_HEADER SET STATUS='" + safeStatus + "',CLOSED_DATE='" + closedDate + "',ASSIGNED_TO='" + safeUser + "'";
                strSQL += " WHERE ISSUEID=" + IssueID.ToString() ;
                if (!websvr.UpdateDB(strSQL, ref errmsg, ""))
                {
                    lpass = false;
                    return lpass;
                }
                lpass = true;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message.ToString();
                lpass = false;
            }
            return lpass;
        }

        /// <summary>
        /// ExecuteNonQuery a SQL command through the web service
        /// </summary>
        /// <param name="sqlString">SQL Command</param>
        /// <returns>Back Excuation Result</returns>
        public bool ExecuteNonQuery(string sqlString, ref string errMsg)
        {
            // This stays false if UpdateDB throws; the catch then only records the message.
            lpass = false;

            try
            {

                // The SQL text is passed on unchanged, with no quoting done here.
                lpass = websvr.UpdateDB(sqlString, ref errMsg, "");

                
            }
            catch (Exception ex)
            {
                errMsg = ex.Message.ToString();
            }
            return lpass;
        }
        #endregion
    }
}
