/*
 * Fetches rows from a remote database through the websvr proxy and hands them back in a
 * caller-supplied DataSet. Each public Get method builds one or more SELECT statements and then
 * branches on Method. "Dataset" fills the DataSet in a single proxy call. "XML" asks the proxy to
 * write the result to a file, fetches that file by name from URLXML with StartXMLHttpDownload,
 * polls once a second until a callback reports the end, and reads the file back with ReadXml. The
 * HTTP callbacks (OnReceiveHttpData, OnHttpDone, OnHttpError) share instance fields with the
 * waiting method: DownloadState, _errormsg, http and the byte counters. Because of that, one
 * instance handles a single download at a time.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Data;
using System.Data.SqlClient;
using SolvoRio.Library_Resources;

#endregion


namespace SolvoRio.Online_Service.Webservice_Controller.Classes
{
    /// <summary>
    /// Every Get method calls Reset on the ref DataSet before filling it, so the caller must pass
    /// an existing instance. In all methods except GetTableCodeWithoutSave, a null DataSet throws
    /// out of the method instead of being reported through errmsg.
    /// </summary>
    public class Download
    {
      
        #region  Ws delegate declaration
        /// <summary>
        /// Receives values clamped to 0..100 by OnReceiveHttpData. The value stays 0 while the
        /// server has sent no content length.
        /// </summary>
        public delegate void HttpReceiveFilePercentDelegate(int percent);

        /// <summary>
        /// The same delegate type serves both the start and the finish events, so a handler gets
        /// only the file name and must know which event it was attached to.
        /// </summary>
        public delegate void HttpDownloadFileDoneDelegate(string Filename);

        public delegate void HttpErroMessageDelegate(string Message);

        public delegate void HttpFileDownloadedDelegate(string Filename);

        public delegate void WaitProcessDelegate();
        public delegate void CheckLocalFilesDelegate(bool Start, int totalFiles, string Message);
        public delegate void CheckingFilesDelegate(int numFiles);
        public delegate void WsProceesStatusDelegate(bool Sucess, string Message);
        public delegate  void UpdateFile();
        internal delegate void deleTask();

        #endregion

        #region ws event declaration


        /// <summary>
        /// Raised through FireOnHttpReceiveFileEvent once for every data chunk the HTTP object
        /// reports, with the running percentage of the current file.
        /// </summary>
        public event HttpReceiveFilePercentDelegate OnHttpReceiveFileEvent;
        /// <summary>
        /// Raised from OnHttpDone after the rename attempt, whether the rename succeeded or not. A
        /// handler can't tell success from this event alone.
        /// </summary>
        public event HttpDownloadFileDoneDelegate OnHttpFileDownloadedEvent;
        /// <summary>
        /// Raised by StartXMLHttpDownload before StartDownload is called, with the bare file name
        /// and not the full URL.
        /// </summary>
        public event HttpDownloadFileDoneDelegate OnHttpFileStartDownloadEvent;
        /// <summary>
        /// Raised from OnHttpError with the socket message. The same text is stored in _errormsg,
        /// and that ends the wait in the calling Get method.
        /// </summary>
        public event HttpErroMessageDelegate OnHttpErroMessageEvent;
        public event CheckLocalFilesDelegate OnCheckLocalFileEvent;
        public event CheckingFilesDelegate OnCheckingLocalFileEvent;
        public event WsProceesStatusDelegate OnWsProceesStatusEvent;
        public event UpdateFile OnUpdateEvent;

        #endregion

        #region Webservice
        /// <summary>
        /// Every Get method sends its SQL here. Settings such as Timeout persist on this shared
        /// object between calls.
        /// </summary>
        public ServiceSP websvr = new ServiceSP();
        public Upload Upload = new Upload();
        #endregion

        /// <summary>
        /// Each Get method sets this to true on entry and returns it at the end. Because it is a
        /// field, its last value stays visible on the instance after the call.
        /// </summary>
        public bool lpass = true;
        /// <summary>
        /// Set to false by each XML branch just before a download starts, and set to true only by
        /// OnHttpDone after a successful rename. The polling loops watch it.
        /// </summary>
        public bool DownloadState = false;

        /// <summary>
        /// Holds the statement last built by any Get method. Each method overwrites it from scratch
        /// before use.
        /// </summary>
        string SQLStatement="";
        /// <summary>
        /// Base URL that StartXMLHttpDownload joins with "/" and the file name. For a file F, the
        /// request goes to URLXML + "/F".
        /// </summary>
        private string URLXML = Application_Setting.Web_Service.Para.GLEX_XMLURL;
        private string URLATTACHMENT = Application_Setting.Web_Service.Para.GLEX_ATTCHURL;
        /// <summary>
        /// Name of the sub-folder under downDir where downloads land. Every XML branch sets it to
        /// "XML" before starting a download.
        /// </summary>
        private string DownloadDir = "XML";

        /// <summary>
        /// Only the announcement methods call its UpdateIP, and they do it before building their
        /// queries.
        /// </summary>
        public UpdateIP.General UpdateIP_General = new UpdateIP.General();
      

        #region EscapeSql
        /// <summary>
        /// Doubles every single quote, so a value such as it's becomes it''s and stays inside the
        /// surrounding '...' literal. A null input stays null, and C# string concatenation then
        /// treats it as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region GetForumContent
        /// <summary>
        /// Loads forum categories, topics and content as three batched result sets. When a user is
        /// logged in, topics and content are limited to the current OnlineID account.
        /// </summary>
        public bool GetForumContent(ref DataSet dsRecord, string Method, ref string errmsg)
        {
            // Reset first, so a failure from an earlier call doesn't leak into this result.
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
           
            // Only "Dataset" and "XML" are handled. Any other Method value leaves the DataSet
            // untouched and returns true with errmsg unchanged.
            switch (Method)
            {
                case "Dataset":                   
                    // Clearing the DataSet removes tables and schema from any earlier fill, so the
                    // result holds only this query's tables.
                    dsRecord.Reset();
                    sTable=Forum_TableName.Forum;

                    sFilter =" ORDER BY LAST_UPDATED DESC";
                    // The statements are joined with ";" into one batch. The categories, ordered
                    // by CATID, come first, so they are the first result set.
                    SQLStatement = "SELECT * FROM " + Forum_TableName.Category + " ORDER by CATID";
                    SQLStatement = SQLStatement + ";" + "SELECT * FROM " + Forum_TableName.Main_Topic;

                    // The test is on UserID, but the value compared against ACC_NO is OnlineID.
                    // UserID must be non-null, because Trim is called on it.
                    if (GlobalParameter.UserID.Trim().Length > 0)
                    {
                        SQLStatement = SQLStatement+ " WHERE ACC_NO='"+EscapeSql(GlobalParameter.OnlineID)+"' ";
                    }    

                    // sFilter is an ORDER BY clause, so it must come after the optional WHERE.
                    // Putting it before the WHERE would produce invalid SQL.
                    SQLStatement = SQLStatement + sFilter;

                    // Adds a computed DISP_CONTENT column: the content text cast to
                    // NVARCHAR(4000), then " - by " and the creator, then " at " and CREATED_DATE
                    // in style 103 (dd/mm/yyyy). For example, text Hi by user U on day 7 of month
                    // 2 gives "Hi      - by U at 07/02/yyyy".
                    SQLStatement = SQLStatement + ";" + "SELECT *,(CONVERT(NVARCHAR(4000),TCONTENT) + '      - by ' + CREATED_BY + ' at ' + CONVERT(NVARCHAR(20),CREATED_DATE, 103)) AS DISP_CONTENT FROM " + Forum_TableName.Content;

                    if (GlobalParameter.UserID.Trim().Length > 0)
                    {
                        SQLStatement = SQLStatement+ " WHERE ACC_NO='"+EscapeSql(GlobalParameter.OnlineID)+"' ";
                    }   

                    SQLStatement = SQLStatement + sFilter;

                    // A Timeout of -1 is set on the shared proxy. It stays in effect for every
                    // later call on this instance, including those from methods that never set it.
                    websvr.Timeout = -1;
                    // The proxy fills dsRecord by ref and reports failure through its return value
                    // and errmsg. The if/else below only decides whether to read the row count.
                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, Forum_TableName.Forum, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        // Tables[0] is the category result. If the service returned no tables,
                        // this indexer throws. GetLatestNewsContent is the only place that guards
                        // against that.
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=Forum_TableName.Forum;
                    
                    sFilter =" ORDER BY LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Forum_TableName.Category + " ORDER by CATID";
                    SQLStatement = SQLStatement + ";" + "SELECT * FROM " + Forum_TableName.Main_Topic;

                    if (GlobalParameter.UserID.Trim().Length > 0)
                    {
                        SQLStatement = SQLStatement+ " WHERE ACC_NO='"+EscapeSql(GlobalParameter.OnlineID)+"' ";
                    }    

                    SQLStatement = SQLStatement + sFilter;

                    SQLStatement = SQLStatement + ";" + "SELECT *,(CONVERT(NVARCHAR(4000),TCONTENT) + '      - by ' + CREATED_BY + ' at ' + CONVERT(NVARCHAR(20),CREATED_DATE, 103)) AS DISP_CONTENT FROM " + Forum_TableName.Content;

                    if (GlobalParameter.UserID.Trim().Length > 0)
                    {
                        SQLStatement = SQLStatement+ " WHERE ACC_NO='"+EscapeSql(GlobalParameter.OnlineID)+"' ";
                    }  
                    SQLStatement = SQLStatement + sFilter;

                    websvr.Timeout = -1;
                    // The service is asked to write the same batched query to a file named after
                    // the forum table with an .XML suffix. The download below then requests that
                    // name with a lower-case .xml suffix.
                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        // Clearing the flag before the download starts matters because a true left
                        // over from an earlier download would end the wait loop at once.
                        DownloadState = false;
                        DownloadDir = "XML";
                        // Starts the asynchronous fetch and returns at once. The loop that follows
                        // waits for the callbacks to move DownloadState or _errormsg.
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            // Waits in one-second steps. The loop ends only when OnHttpDone or
                            // OnHttpError changes a field, so those callbacks must arrive on a
                            // thread other than this one.
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        // A non-empty _errormsg came from OnHttpError or a failed rename in
                        // OnHttpDone. The break leaves the switch, so the file is not read and
                        // false is returned.
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        // Opens a path relative to the current working directory.
                        // FileShare.ReadWrite lets the open succeed even if another handle on the
                        // file is still open.
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            // ReadXml builds the tables from the file's own schema or contents,
                            // because Reset removed any previous schema.
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            // The close is in finally, so the file handle is released even when
                            // ReadXml throws on malformed XML.
                            sr.Close();
                        }

                       
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        } 
        #endregion


    /// <summary>
    /// Same three result sets as GetForumContent but with no account filter and no ORDER BY on
    /// topics or content. All rows are returned in server order, except the categories, which stay
    /// ordered by CATID.
    /// </summary>
    public bool GetForumContent_Host(ref DataSet dsRecord, string Method, ref string errmsg)

       {
        // As in the other Get methods, the shared flag is reset so only this call's outcome is
        // returned.
        lpass = true;
        int max_records = 0;
            string sTable="";
           

    switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=Forum_TableName.Forum;

                    // Three statements in one batch. Their order sets the order of the tables in
                    // the result: categories, topics, then content.
                    SQLStatement = "SELECT * FROM " + Forum_TableName.Category + " ORDER by CATID";
                    SQLStatement = SQLStatement + ";" + "SELECT * FROM " + Forum_TableName.Main_Topic;

                    SQLStatement = SQLStatement + ";" + "SELECT *,(CONVERT(NVARCHAR(4000),TCONTENT) + '      - by ' + CREATED_BY + ' at ' + CONVERT(NVARCHAR(20),CREATED_DATE, 103)) AS DISP_CONTENT FROM " + Forum_TableName.Content;

                    // Like the non-host forum method, this sets an infinite-style Timeout on the
                    // shared proxy before querying.
                    websvr.Timeout = -1;
                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, Forum_TableName.Forum, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
                case "XML":
                    dsRecord.Reset();
                    sTable=Forum_TableName.Forum;

                    SQLStatement = "SELECT * FROM " + Forum_TableName.Category + " ORDER by CATID";
                    SQLStatement = SQLStatement + ";" + "SELECT * FROM " + Forum_TableName.Main_Topic;

                    SQLStatement = SQLStatement + ";" + "SELECT *,(CONVERT(NVARCHAR(4000),TCONTENT) + '      - by ' + CREATED_BY + ' at ' + CONVERT(NVARCHAR(20),CREATED_DATE, 103)) AS DISP_CONTENT FROM " + Forum_TableName.Content;

                    websvr.Timeout = -1;
                    // The file name passed here must match the name downloaded next, apart from
                    // the letter case of the suffix, because the download requests sTable +
                    // ".xml".
                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        // Clear the completion flag before the request starts so the wait below
                        // only ends for this download.
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        // The read goes through the working-directory-relative XML folder, while
                        // StartXMLHttpDownload writes under downDir. The two agree only when the
                        // working directory is the startup path.
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        }

         #region GetIssueHeader

        /// <summary>
        /// Loads issue headers and their responses. With mode "Host", or with no logged-in UserID,
        /// every branch's issues are returned. Otherwise only rows whose ACC_NO equals BranchID are
        /// returned.
        /// </summary>
        public bool GetIssueHeader(ref DataSet dsRecord, string Method, ref string errmsg,string mode)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string XML_file_name = "";
            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=Issue_Report_TableName.Main_Header;

                    SQLStatement = "SELECT * FROM " + Issue_Report_TableName.Main_Header;

                    // Both parts must hold for the filter: a non-blank UserID and a mode other
                    // than "Host". For example, UserID "u1" with mode "Host" gives an unfiltered
                    // header query.
                    if (GlobalParameter.UserID.Trim().Length > 0 && mode!="Host")
                    {
                        // The account filter uses BranchID, not OnlineID as the forum methods do.
                        SQLStatement = SQLStatement + " WHERE ACC_NO='" + EscapeSql(GlobalParameter.BranchID) + "'";                    
                    }
                    // The ORDER BY comes after the optional WHERE and applies only to the header
                    // statement. Responses are returned in server order.
                    SQLStatement = SQLStatement  + " ORDER BY REPORTED_DATE DESC";

                    // Responses form the second result set, so they become the second table after
                    // the headers.
                    SQLStatement = SQLStatement + ";" + "SELECT * FROM " + Issue_Report_TableName.Response;

                    if (GlobalParameter.UserID.Trim().Length > 0 && mode!="Host")
                    {
                        SQLStatement = SQLStatement + " WHERE ACC_NO='" + EscapeSql(GlobalParameter.BranchID) + "'";                    
                    }
                    

                    // The header table name is passed as the table argument, and the header result
                    // is Tables[0] in the count below.
                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, Issue_Report_TableName.Main_Header , ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=Issue_Report_TableName.Main_Header;
                    
                    SQLStatement = "SELECT * FROM " + Issue_Report_TableName.Main_Header;

                    if (GlobalParameter.UserID.Trim().Length > 0 && mode!="Host")
                    {
                        SQLStatement = SQLStatement + " WHERE ACC_NO='" + EscapeSql(GlobalParameter.BranchID) + "'";                    
                    }
                    SQLStatement = SQLStatement  + " ORDER BY REPORTED_DATE DESC";

                    SQLStatement = SQLStatement + ";" + "SELECT * FROM " + Issue_Report_TableName.Response;
                    if (GlobalParameter.UserID.Trim().Length > 0  && mode!="Host")
                    {
                        SQLStatement = SQLStatement + " WHERE ACC_NO='" + EscapeSql(GlobalParameter.BranchID) + "'";                    
                    }
                    // The file name includes the branch so files for different branches stay apart
                    // on the service side. For BranchID B01 it is the header table name followed
                    // by _B01.XML.
                    XML_file_name = sTable+"_"+GlobalParameter.BranchID+ ".XML";
                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, XML_file_name );
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                       
                            // Copies a local file named XML_file_name to sTable.xml in the working
                            // directory, overwriting any existing copy. If no such local file
                            // exists, File.Copy throws out of this method, which has no catch.
                            System.IO.File.Copy(XML_file_name, sTable + ".xml", true);
                       
                        // Downloads the generic sTable.xml name, not the branch-specific name
                        // passed to the service.
                        StartXMLHttpDownload(sTable + ".xml", URLXML);

                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        }//GetIssueHeader

         #endregion

        #region GetIssueHeader_Summary

        /// <summary>
        /// Like GetIssueHeader, except that when no branch filter applies, the headers are limited
        /// to the NEW, ATTENDED and OPEN statuses.
        /// </summary>
        public bool GetIssueHeader_Summary(ref DataSet dsRecord, string Method, ref string errmsg,string mode)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string XML_file_name = "";

            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=Issue_Report_TableName.Main_Header;

                    SQLStatement = "SELECT * FROM " + Issue_Report_TableName.Main_Header;

                    // This is an if/else, so exactly one WHERE is ever appended to the header
                    // statement. A branch user gets their own issues in any status; a host, or a
                    // caller with no UserID, gets the open statuses for all branches.
                    if (GlobalParameter.UserID.Trim().Length > 0 && mode!="Host")
                    {
                        SQLStatement = SQLStatement + " WHERE ACC_NO='" + EscapeSql(GlobalParameter.BranchID) + "'";                    
                    }
                    else
                    {
                        // The three statuses are wrapped in parentheses so that the ORDER BY added
                        // next binds to the whole condition.
                        SQLStatement += " WHERE (STATUS='NEW' OR STATUS='ATTENDED'" +
                                        " OR STATUS='OPEN')";
                    }


                    SQLStatement = SQLStatement  + " ORDER BY REPORTED_DATE DESC";

                    // The response query gets the branch filter only. In the host case it is not
                    // limited by status, so responses to closed issues are returned too.
                    SQLStatement = SQLStatement + ";" + "SELECT * FROM " + Issue_Report_TableName.Response;

                    if (GlobalParameter.UserID.Trim().Length > 0 && mode!="Host")
                    {
                        SQLStatement = SQLStatement + " WHERE ACC_NO='" + EscapeSql(GlobalParameter.BranchID) + "'";                    
                    }
                    
                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, Issue_Report_TableName.Main_Header , ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=Issue_Report_TableName.Main_Header;
                    
                    SQLStatement = "SELECT * FROM " + Issue_Report_TableName.Main_Header;

                    if (GlobalParameter.UserID.Trim().Length > 0 && mode!="Host")
                    {
                        SQLStatement = SQLStatement + " WHERE ACC_NO='" + EscapeSql(GlobalParameter.BranchID) + "'";                    
                    }
                    else
                    {
                        // Same status rule as the Dataset branch, so both Methods return the same
                        // header rows for the same inputs.
                        SQLStatement += " WHERE (STATUS='NEW' OR STATUS='ATTENDED'" +
                                        " OR STATUS='OPEN')";
                    }
                    SQLStatement = SQLStatement  + " ORDER BY REPORTED_DATE DESC";

                    SQLStatement = SQLStatement + ";" + "SELECT * FROM " + Issue_Report_TableName.Response;
                    if (GlobalParameter.UserID.Trim().Length > 0  && mode!="Host")
                    {
                        SQLStatement = SQLStatement + " WHERE ACC_NO='" + EscapeSql(GlobalParameter.BranchID) + "'";                    
                    }
                    // Same branch-specific naming as GetIssueHeader. The branch ID is placed in
                    // the file name without escaping.
                    XML_file_name = sTable+"_"+GlobalParameter.BranchID+ ".XML";
                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, XML_file_name );
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";

                        // Overwrites any sTable.xml already in the working directory with the
                        // branch-specific file before the download starts.
                        System.IO.File.Copy(XML_file_name, sTable + ".xml", true);
                       
                        StartXMLHttpDownload(sTable + ".xml", URLXML);

                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        }//GetIssueHeader_Summary

         #endregion

        #region GetKnowledgeBase_Type
        /// <summary>
        /// Loads the whole knowledge-base type table. It has no filter parameters, and it does not
        /// count rows.
        /// </summary>
        public bool GetKnowledgeBase_Type(ref DataSet dsRecord, string Method, ref string errmsg)
        {
            lpass = true;
            string sFilter="";
            string sTable="";
           
            // The table is chosen before the switch, so both branches and the XML file name use
            // the same name.
            sTable=KnowledgeBase_TableName.KnowledgeBase_Type;
            switch (Method)
            {
                case "Dataset":
                    
                    dsRecord.Reset();
                    
                    SQLStatement = "SELECT * FROM " + sTable;

                    // sFilter is still empty here, so the statement stays a plain SELECT * of the
                    // type table.
                    if(sFilter!="")   
                    {
                        SQLStatement = SQLStatement + " WHERE " + sFilter;
                    }

                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    
                    SQLStatement = "SELECT * FROM " + sTable;
                    if(sFilter!="")   
                    {    SQLStatement = SQLStatement + " WHERE " + sFilter;
                    }

                    // Same file-then-download pattern as the other XML branches, with the table
                    // name as the file stem.
                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        // From here the XML branch matches the others: wait for a callback, then
                        // read the working-directory copy.
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        
                    }
                    // Unlike most Get methods, this one doesn't read Tables[0] afterwards, so an
                    // empty result doesn't throw here.
                    break;
            }
            return lpass;
        } 
        #endregion

        #region GetKnowledgeBase
        /// <summary>
        /// Searches knowledge-base headers. sKeywords does a LIKE match, sType "00" means any type,
        /// and sSystemID "All" means any system. SearchContent adds the keyword test on SOLUTION as
        /// well.
        /// </summary>
        public bool GetKnowledgeBase(ref DataSet dsRecord, string Method, string sKeywords, string sSystemID, string sType, bool SearchContent, ref string errmsg)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
           

            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=KnowledgeBase_TableName.Main_Header;

                    // With keywords present, the subject test always comes first, so every later
                    // condition starts with AND.
                    if(sKeywords != "")
                    {
                        // Matches the keyword anywhere in KB_SUBJECT. The keyword is
                        // quote-escaped, but % and _ inside it still act as LIKE wildcards.
                        sFilter = " KB_SUBJECT like '%" + EscapeSql(sKeywords) + "%'";
                        if(SearchContent == true)
                        {
                            // Combined with AND, not OR, so with SearchContent true a row must
                            // contain the keyword in both subject and solution. For example,
                            // keyword "net" with type "02" gives KB_SUBJECT like '%net%' AND
                            // SOLUTION like '%net%' AND KB_TYPE ='02'.
                            sFilter = sFilter + " AND SOLUTION like '%" + EscapeSql(sKeywords) + "%'";
                        }
                        // "00" is the value that skips the type condition. Any other code is
                        // compared exactly.
                        if(sType != "00")
                        {
                            sFilter = sFilter + " AND KB_TYPE ='" + EscapeSql(sType) + "'";
                        }
                        // The comparison with "All" is case-sensitive, so "all" would be used as a
                        // literal system ID.
                        if(sSystemID != "All")
                        {
                            sFilter = sFilter + " AND SYSTEMID='" + EscapeSql(sSystemID) + "'";
                        }
                            
                    }
                    else
                    {
                        // Without keywords, the first condition present must not start with AND,
                        // which is why the type and system cases are nested.
                        if(sType != "00")
                        {
                            sFilter = sFilter + " KB_TYPE ='" + EscapeSql(sType) + "'";
                            if(sSystemID != "All")
                            {
                                sFilter = sFilter + " AND SYSTEMID='" + EscapeSql(sSystemID) + "'";
                            }
                        }
                        else
                        {
                            // With type "00" and system "All", sFilter stays empty and every
                            // header row is returned.
                            if(sSystemID != "All")
                            {
                                sFilter = sFilter + " SYSTEMID='" + EscapeSql(sSystemID) + "'";
                            }
                        }
                    }
                    // The WHERE keyword is added only when sFilter has content. The condition
                    // pieces themselves never include it.
                    SQLStatement = "SELECT * FROM " + KnowledgeBase_TableName.Main_Header;

                    if(sFilter!="")   
                    {
                        SQLStatement = SQLStatement + " WHERE " + sFilter;
                    }
                    

                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg );
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=KnowledgeBase_TableName.Main_Header;
                    
                    if(sKeywords != "")
                    {
                        // Same filter construction as the Dataset branch, so both Methods select
                        // the same rows for the same arguments.
                        sFilter = " KB_SUBJECT like '%" + EscapeSql(sKeywords) + "%'";
                        if(SearchContent == true)
                        {
                            sFilter = sFilter + " AND SOLUTION like '%" + EscapeSql(sKeywords) + "%'";
                        }
                        if(sType != "00")
                        {
                            sFilter = sFilter + " AND KB_TYPE ='" + EscapeSql(sType) + "'";
                        }
                        if(sSystemID != "All")
                        {
                            sFilter = sFilter + " AND SYSTEMID='" + EscapeSql(sSystemID) + "'";
                        }
                    }
                    else
                    {
                        if(sType != "00")
                        {
                            sFilter = sFilter + " KB_TYPE ='" + EscapeSql(sType) + "'";
                            if(sSystemID != "All")
                            {
                                sFilter = sFilter + " AND SYSTEMID='" + EscapeSql(sSystemID) + "'";
                            }
                        }
                        else
                        {
                            if(sSystemID != "All")
                            {
                                sFilter = sFilter + " SYSTEMID='" + EscapeSql(sSystemID) + "'";
                            }
                        }
                    }
                    SQLStatement = "SELECT * FROM " + KnowledgeBase_TableName.Main_Header;
                    if(sFilter!="")   
                    {
                        SQLStatement = SQLStatement + " WHERE " + sFilter;
                    }

                   
                    // The file name depends only on the table, so searches with different keywords
                    // reuse and overwrite the same file.
                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        } 
        #endregion

        #region GetKnowledgeBase_Full
        /// <summary>
        /// Loads the whole knowledge-base key table. sFilter is never filled here, so no WHERE is
        /// added.
        /// </summary>
        public bool GetKnowledgeBase_Full(ref DataSet dsRecord, string Method, ref string errmsg)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
           
            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    // This table name is used for the query, the proxy's table argument and the
                    // XML file name.
                    sTable=KnowledgeBase_TableName.KnowledgeBase_Key;

                    SQLStatement = "SELECT * FROM " + KnowledgeBase_TableName.KnowledgeBase_Key;

                    if(sFilter!="")   
                    {
                        SQLStatement = SQLStatement + " WHERE " + sFilter;
                    }
                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=KnowledgeBase_TableName.KnowledgeBase_Key;
                    
                    SQLStatement = "SELECT * FROM " + KnowledgeBase_TableName.KnowledgeBase_Key; 

                    if(sFilter!="")   
                    {
                        SQLStatement = SQLStatement + " WHERE " + sFilter;
                    }

                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        } 
        #endregion

        #region GetKnowledgeBase_Solution
        /// <summary>
        /// Loads the whole knowledge-base solution table in the same way as GetKnowledgeBase_Full.
        /// </summary>
        public bool GetKnowledgeBase_Solution(ref DataSet dsRecord, string Method, ref string errmsg)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
           
            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    // Table name used consistently for the query, the proxy argument and the file
                    // stem.
                    sTable=KnowledgeBase_TableName.KnowledgeBase_Solution;

                    SQLStatement = "SELECT * FROM " + KnowledgeBase_TableName.KnowledgeBase_Solution;

                    if(sFilter!="")   
                    {
                        SQLStatement = SQLStatement + " WHERE " + sFilter;
                    }
                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=KnowledgeBase_TableName.KnowledgeBase_Solution;
                    
                    SQLStatement = "SELECT * FROM " + KnowledgeBase_TableName.KnowledgeBase_Solution; 

                    if(sFilter!="")   
                    {
                        SQLStatement = SQLStatement + " WHERE " + sFilter;
                    }

                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        } 
        #endregion

        #region GetAnnouncementContent
        /// <summary>
        /// Loads announcements that have not expired, newest update first. It first writes a
        /// trimmed OnlineID back into GlobalParameter and calls UpdateIP_General.UpdateIP.
        /// </summary>
        public bool GetAnnouncementContent(ref DataSet dsRecord, string Method, ref string errmsg)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
            string ExpDate = "";

            // Trim is called with no null check, so OnlineID must be non-null. The trimmed value
            // replaces the global for all later readers.
            GlobalParameter.OnlineID = GlobalParameter.OnlineID.Trim();
            // Runs before the query on every call, whatever the Method value.
            UpdateIP_General.UpdateIP();

            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=Announcement_TableName.Main_Header;

                    // Builds month/day/year with no zero padding and appends midnight. For month 3
                    // and day 5 it gives 3/5/ followed by the year and 12:00:00 AM. The server has
                    // to parse this string in month-first order.
                    ExpDate =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";

                    // Strictly greater than the start of today, so an announcement whose expiry is
                    // exactly midnight today is excluded.
                    sFilter = " WHERE ANN_EXPIRED > '" + ExpDate + "' ORDER by LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Announcement_TableName.Main_Header + " " + sFilter;

                    // The result goes into the DataSet under the announcement header table name.
                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=Announcement_TableName.Main_Header;
                    
                    ExpDate =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";
                    
                    // Same expiry rule and order as the Dataset branch.
                    sFilter = " WHERE ANN_EXPIRED > '" + ExpDate + "' ORDER by LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Announcement_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        } 
        #endregion

        #region GetAnnouncementContent_Main
        
        /// <summary>
        /// Like GetAnnouncementContent, but it calls UpdateIP only when OnlineID is non-blank, and
        /// it also filters on the configured Source.
        /// </summary>
        public bool GetAnnouncementContent_Main(ref DataSet dsRecord, string Method, ref string errmsg)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
            string ExpDate = "";

            // The blank check lets callers with no online ID skip UpdateIP entirely. A null
            // OnlineID still throws on Trim.
            if (GlobalParameter.OnlineID.Trim() != "")
            {
                GlobalParameter.OnlineID = GlobalParameter.OnlineID.Trim();
                UpdateIP_General.UpdateIP();
            }
   
            
            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=Announcement_TableName.Main_Header;

                    ExpDate =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";

                    // Adds SOURCE equal to the application's configured source, quote-escaped.
                    // Announcements tagged with another source are left out.
                    sFilter = " WHERE ANN_EXPIRED > '" + ExpDate + "' AND SOURCE = '"+EscapeSql(Application_Setting.Global.Para.Source)+"'" +
                        " ORDER by LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Announcement_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=Announcement_TableName.Main_Header;
                    
                    ExpDate =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";
                    
                    sFilter = " WHERE ANN_EXPIRED > '" + ExpDate + "' AND SOURCE = '"+EscapeSql(Application_Setting.Global.Para.Source)+"'" +
                        " ORDER by LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Announcement_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;
            }
            return lpass;
        } 
        #endregion

        #region GetLatestNewsContent
        /// <summary>
        /// Loads news items that have not expired. Only the XML branch sorts them by LAST_UPDATED.
        /// </summary>
        public bool GetLatestNewsContent(ref DataSet dsRecord, string Method, ref string errmsg)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
            string sDateExp="";

            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=Latest_News_TableName.Main_Header;

                    sDateExp =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";

                    // This branch has no ORDER BY, so the row order comes from the server.
                    sFilter = " WHERE NEWS_EXPIRED > '" + sDateExp + "'";
                    SQLStatement = "SELECT * FROM " + Latest_News_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = 0;
                        // Only this branch checks the table count before reading Tables[0], so an
                        // empty DataSet gives a count of 0 instead of an exception.
                        if(dsRecord.Tables.Count>0)
                        {
                            max_records = dsRecord.Tables[0].Rows.Count;
                        }
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=Latest_News_TableName.Main_Header;
                    
                    sDateExp =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";

                    // The XML branch adds newest-first ordering, which the Dataset branch doesn't
                    // do.
                    sFilter = " WHERE NEWS_EXPIRED > '" +sDateExp + "' ORDER by LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Latest_News_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;

                    }
                    break;
            }
            return lpass;
        } 
        #endregion

        #region GetLatestNewsContent_Main
        /// <summary>
        /// Same as GetLatestNewsContent, plus a SOURCE filter and newest-first order in both
        /// branches.
        /// </summary>
        public bool GetLatestNewsContent_Main(ref DataSet dsRecord, string Method, ref string errmsg)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
            string sDateExp="";

            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=Latest_News_TableName.Main_Header;

                    sDateExp =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";

                    // Expiry later than the start of today, source equal to the configured one,
                    // newest update first.
                    sFilter = " WHERE NEWS_EXPIRED > '" + sDateExp + "' AND SOURCE = '"+EscapeSql(Application_Setting.Global.Para.Source)+"'" +
                        " ORDER by LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Latest_News_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=Latest_News_TableName.Main_Header;
                    
                    sDateExp =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";

                    sFilter = " WHERE NEWS_EXPIRED > '" + sDateExp + "' AND SOURCE = '"+EscapeSql(Application_Setting.Global.Para.Source)+"'" +
                        " ORDER by LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Latest_News_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;

                    }
                    break;
            }
            return lpass;
        } 
        #endregion

        #region GetPrivateLatestNewsContent
        /// <summary>
        /// Loads news rows for one NEWS_GROUP with no expiry condition. Expired items in the group
        /// are returned too.
        /// </summary>
        public bool GetPrivateLatestNewsContent(ref DataSet dsRecord, string Method, ref string errmsg,string sGroup)
        {
            lpass = true;
            int max_records = 0;
            string sTable="";
            string sFilter = "";
            string sDateExp="";

            switch (Method)
            {
                case "Dataset":
                    dsRecord.Reset();
                    sTable=Latest_News_TableName.Main_Header;

                    sDateExp =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";

                    // The group value is quote-escaped. An empty sGroup matches only rows whose
                    // NEWS_GROUP is an empty string.
                    sFilter = " WHERE NEWS_GROUP = '" + EscapeSql(sGroup) + "'";
                    SQLStatement = "SELECT * FROM " + Latest_News_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        max_records = dsRecord.Tables[0].Rows.Count;
                    }
                    break;

                case "XML":
                    dsRecord.Reset();
                    sTable=Latest_News_TableName.Main_Header;
                    
                    sDateExp =System.DateTime .Today.Month .ToString ()+"/"+ System.DateTime .Today.Day .ToString ()+"/"+System.DateTime .Today.Year .ToString ()+" 12:00:00 AM";

                    // The XML branch adds newest-first ordering. The Dataset branch returns server
                    // order.
                    sFilter = " WHERE NEWS_GROUP = '" + EscapeSql(sGroup) + "' ORDER by LAST_UPDATED DESC";
                    SQLStatement = "SELECT * FROM " + Latest_News_TableName.Main_Header + " " + sFilter;

                    lpass =websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                    if (!lpass)
                    {
                        lpass = false;
                    }
                    else
                    {
                        DownloadState = false;
                        DownloadDir = "XML";
                        StartXMLHttpDownload(sTable + ".xml", URLXML);


                        //check the download state to release the flag
                        do
                        {
                            System.Threading.Thread.Sleep(1000);

                        } while (DownloadState == false && _errormsg == "");
                        if (_errormsg != "")
                        {
                            errmsg = _errormsg;
                            lpass = false;
                            break;
                        }
                        System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        try
                        {
                            dsRecord.ReadXml(sr);
                        }
                        finally
                        {
                            sr.Close();
                        }

                        max_records = dsRecord.Tables[0].Rows.Count;

                    }
                    break;
            }
            return lpass;
        } 
        #endregion


       #region PrepareResponse
        /// <summary>
        /// Returns true without reading dsSource or Module and without changing dsTarget or errmsg.
        /// </summary>
        private bool PrepareResponse(DataSet dsSource, ref DataSet dsTarget, string Module, ref string errmsg)
        {
            return true;
        } 
        #endregion

        #region Abort_Webservice
        /// <summary>
        /// Passes the call straight to the proxy's Abort. Any HTTP download in progress is not
        /// touched.
        /// </summary>
        public void Abort_Webservice()
        {
            websvr.Abort();
        } 
        #endregion

        #region GetTableCodeWithoutSave
        /// <summary>
        /// Generic loader: SELECT * from any table with a caller-written tail clause. Unlike the
        /// other Get methods, it catches exceptions and turns them into errmsg and false.
        /// </summary>
        public bool GetTableCodeWithoutSave(ref DataSet dsRecord, string Table, string Method, string Filter, ref string errmsg)
        {
            lpass = true;
            int max_records = 0;
            string sTable = "";

            
            // The try covers both branches, so failures from Reset, the proxy, the file open or
            // ReadXml all end up in errmsg.
            try
            {
                switch (Method)
                {
                    case "Dataset":
                        dsRecord.Reset();
                        sTable = Table;

                        // Table and Filter are inserted as raw text with no escaping, so Filter
                        // must be a complete clause. For example, Filter "WHERE ACTIVE=1" gives
                        // "SELECT * FROM " + Table + " WHERE ACTIVE=1". An empty Filter leaves a
                        // trailing space.
                        SQLStatement = "SELECT * FROM " + Table + " " + Filter;

                        lpass = websvr.GetSysDBDataInDataset(ref dsRecord, SQLStatement, sTable, ref errmsg);
                        if (!lpass)
                        {
                            lpass = false;
                        }
                        else
                        {
                            max_records = dsRecord.Tables[0].Rows.Count;
                        }
                        break;

                    case "XML":
                        dsRecord.Reset();
                        sTable = Table;

                        SQLStatement = "SELECT * FROM " + Table + " " + Filter;

                        // The file stem is the caller's table name, so it has to be valid both as
                        // a file name and as part of the download URL.
                        lpass = websvr.GetSysDBDataInXML(SQLStatement, sTable, ref errmsg, sTable + ".XML");
                        if (!lpass)
                        {
                            lpass = false;
                        }
                        else
                        {
                            DownloadState = false;
                            DownloadDir = "XML";
                            StartXMLHttpDownload(sTable + ".xml", URLXML);

                            //check the download state to release the flag
                            do
                            {
                                System.Threading.Thread.Sleep(1000);

                            } while (DownloadState == false && _errormsg == "");
                            if (_errormsg != "")
                            {
                                errmsg = _errormsg;
                                lpass = false;
                                // This break leaves the switch inside the try, so the catch is not
                                // involved, and false comes from the line above.
                                break;
                            }
                            System.IO.FileStream sr = new FileStream("XML\\" + sTable + ".xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                            try
                            {
                                dsRecord.ReadXml(sr);
                            }
                            finally
                            {
                                sr.Close();
                            }
                        }
                        break;
                }
            }
            catch (Exception F_Errm)
            {

                // The exception text replaces whatever the proxy or download had put into errmsg.
                errmsg = F_Errm.Message.ToString();
                lpass = false;
            }

            return lpass;
        } 
        #endregion

        #region StartXMLHttpDownload
        /// <summary>
        /// Prepares a fresh HttpDownAsyn for one file, resets the progress and error state, and
        /// starts it. The method returns at once, and completion is reported through the callbacks
        /// wired here.
        /// </summary>
        private void StartXMLHttpDownload(string filename, string downloadUrl)
        {

            // Assigning a new instance replaces the field. CloseHttp sets it back to null when the
            // transfer ends.
            http = new HttpDownAsyn();
            // Joins the base URL and file name with "/". The base URL is expected to have no
            // trailing slash.
            http.URL = downloadUrl + "/" + filename;
            // Each of the four handlers is attached to the new instance. CloseHttp later detaches
            // only the error and done handlers.
            http.OnHttpError += new CommonDelegate(this.OnHttpError);
            http.OnHttpDone += new CommonDelegate(this.OnHttpDone);
            http.OnReceiveData += new CommonDelegate(this.OnReceiveHttpData);
            http.OnReceiveHttpResponse += new CommonDelegate(OnReceiveHttpResponse);

            // Creates the folder if it is missing. The test and create paths are downDir +
            // DownloadDir, and downDir already ends with a backslash.
            if (!System.IO.Directory.Exists(downDir + DownloadDir)) System.IO.Directory.CreateDirectory(downDir + DownloadDir);

            // The target folder is given with a trailing backslash. OnHttpDone builds the finished
            // file path from the same pieces.
            http.DownloadPath = downDir + "\\" + DownloadDir + "\\";
            // The counters are zeroed so the percentage for this file doesn't include bytes from
            // an earlier download.
            nTotal = 0;
            nContentLen = 0;
            // Clearing the error before starting is needed, because the caller's wait loop stops
            // on any non-empty _errormsg. A stale message would end it at once.
            _errormsg = "";
            // Handlers see the start event before any data events for this file.
            FireOnHttpFileStartDownloadEvent(filename);
            // Starts the transfer. Progress, response, done and error then arrive through the
            // handlers wired above.
            http.StartDownload();



        } 
        #endregion

        #region Download Events
        /// <summary>
        /// Adds each chunk's byte count to nTotal and turns the running total into a whole
        /// percentage of nContentLen. For example, 512 bytes received of 2048 gives 25.
        /// </summary>
        internal void OnReceiveHttpData(object sender, HttpEventArgs e)
        {
            //add to nTotal
            nTotal += (long)e.ByteRecv;
            // Without a length from the server the share can't be known: 0 until done.
            double share = nContentLen > 0 ? (double)nTotal / nContentLen * 100 : 0;

            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even value,
            // so 12.5 becomes 12 and 13.5 becomes 14.
            int percent = System.Convert.ToInt32(share);
            // The clamp keeps the value in range when more bytes arrive than the announced length.
            // For example, 3000 of 2000 would be 150 and is reported as 100.
            if (percent > 100) { percent = 100; }
            // Reported on every chunk, even when the percentage hasn't changed.
            FireOnHttpReceiveFileEvent(percent);
        }

        /// <summary>
        /// Turns the temporary .jdw download into the final file name and sets DownloadState. Any
        /// exception goes into _errormsg instead, so either outcome releases the waiting Get
        /// method.
        /// </summary>
        public virtual void OnHttpDone(object sender, HttpEventArgs e)
        {
            try
            {
                // Deletes any earlier copy of the file first, because File.Move throws if the
                // destination already exists.
                if (File.Exists(downDir + "\\" + DownloadDir + "\\" + http.FileName))
                {
                    File.Delete(downDir + "\\" + DownloadDir + "\\" + http.FileName);
                }
                // The code expects the download to be written under the final name plus a .jdw
                // suffix in the same folder.
                string tmpfilename1 = downDir + "\\" + DownloadDir + "\\" + http.FileName + ".jdw";
                string tmpfilename2 = downDir + "\\" + DownloadDir + "\\" + http.FileName;
                // If the .jdw file is missing, Move throws and the catch records the message.
                // DownloadState then stays false, and the caller stops on the error instead.
                File.Move(tmpfilename1, tmpfilename2);
                // Set only after the rename succeeds, so the caller reads a complete file under
                // its final name.
                DownloadState = true;
            }
            catch (Exception F_Errm)
            {
                // A non-empty message here ends the caller's wait and makes the Get method return
                // false with this text.
                _errormsg = F_Errm.Message;
            }

            // Reads http.FileName before CloseHttp sets http to null. Moving this after CloseHttp
            // would throw.
            FireOnHttpFileDownloadedEvent(http.FileName);

            // Stops and detaches the HTTP object once the file has been handled.
            CloseHttp();
            // Counts completed transfers on this instance, including those whose rename failed.
            ++nFileCount;
        }
        /// <summary>
        /// Reports a transfer failure. Setting _errormsg is what ends the caller's one-second
        /// polling loop.
        /// </summary>
        internal void OnHttpError(object sender, HttpEventArgs e)
        {
            // Subscribers are told before the field is set and before the HTTP object is closed.
            FireOnHttpErrorEvent(e.SockMsg);
            _errormsg = e.SockMsg;

            // Releases the HTTP object. Because CloseHttp checks for null, it doesn't matter
            // whether done or error handled it first.
            CloseHttp();


        }
        /// <summary>
        /// Running byte count for the current file. It is reset in StartXMLHttpDownload and added
        /// to per chunk.
        /// </summary>
        internal long nTotal = 0;
        /// <summary>
        /// Content length from the server response. It stays 0 until OnReceiveHttpResponse sets it,
        /// and then the percentage stays 0.
        /// </summary>
        internal long nContentLen = 0;
        /// <summary>
        /// The transfer in progress. It is non-null only between StartXMLHttpDownload and
        /// CloseHttp.
        /// </summary>
        internal HttpDownAsyn http = null;

        /// <summary>
        /// Error text shared between the callbacks and the waiting Get method. Empty means no
        /// error, and StartXMLHttpDownload clears it.
        /// </summary>
        internal string _errormsg = "";
        /// <summary>
        /// Count of finished transfers. It is never reset in the shown code.
        /// </summary>
        internal int nFileCount = 0;


        /// <summary>
        /// Stores the length from the response so later chunks can be turned into a percentage.
        /// </summary>
        internal void OnReceiveHttpResponse(object sender, HttpEventArgs e)
        {
            nContentLen = e.CurrentContentLen;
        }
        /// <summary>
        /// Stops the current transfer and detaches the done and error handlers. It does nothing
        /// when no transfer is open.
        /// </summary>
        internal void CloseHttp()
        {
            // Both OnHttpDone and OnHttpError call this method, so the null check makes a second
            // call harmless.
            if (null == http) return;
            http.StopDownload();
            // Removing with a new delegate instance works because C# delegates compare equal when
            // they have the same target and method.
            http.OnHttpError -= new CommonDelegate(this.OnHttpError);
            http.OnHttpDone -= new CommonDelegate(this.OnHttpDone);
            // Clearing the field marks that no transfer is open. The next StartXMLHttpDownload
            // creates a new one.
            http = null;
        }



        #region fire download events
        /// <summary>
        /// Calls subscribers only when there are any, then writes the message to the console.
        /// </summary>
        internal void FireOnHttpErrorEvent(string Message)
        {
            if (OnHttpErroMessageEvent != null) OnHttpErroMessageEvent(Message);
            Console.WriteLine(Message);
        }

        /// <summary>
        /// Notifies subscribers with the file name and echoes it to the console.
        /// </summary>
        internal void FireOnHttpFileDownloadedEvent(string FileName)
        {
            if (OnHttpFileDownloadedEvent != null) OnHttpFileDownloadedEvent(FileName);
            Console.WriteLine(FileName);
        }
        /// <summary>
        /// Same pattern for the start event. The console line is the same as the finish line, so
        /// the two can't be told apart in console output.
        /// </summary>
        internal void FireOnHttpFileStartDownloadEvent(string FileName)
        {
            if (OnHttpFileStartDownloadEvent != null) OnHttpFileStartDownloadEvent(FileName);
            Console.WriteLine(FileName);
        }
        /// <summary>
        /// Notifies subscribers with the clamped percentage and writes it to the console on every
        /// chunk.
        /// </summary>
        internal void FireOnHttpReceiveFileEvent(int percent)
        {
            if (OnHttpReceiveFileEvent != null) OnHttpReceiveFileEvent(percent);
            Console.WriteLine(percent.ToString());
        }



        #endregion

        /// <summary>
        /// The application's startup folder with a trailing backslash. Download folders are built
        /// under it, while the Get methods read their XML through a working-directory-relative
        /// path.
        /// </summary>
        internal string downDir = Application.StartupPath + "\\";
        internal string downCodeDir = "";
        internal string getDir = "";

        #endregion
    }

   

}
