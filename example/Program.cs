/*
 * Demo start-up that fills GlobalParameter with fixed login values and asks Download for the
 * announcements in Dataset mode. It prints the SUBJECT and ANN_EXPIRED of each row of the first
 * table, or the error text when the call returns false. It then runs the TestConnection form until
 * that form closes.
 */
using System;
using System.Data;
using System.Windows.Forms;
using SolvoRio.Library_Resources;
using SolvoRio.Online_Service.Webservice_Controller;
using SolvoRio.Online_Service.Webservice_Controller.Classes;

namespace SolvoRio.Online_Service.Example
{
    /// <summary>
    /// Example host program: lists the announcements of its source, then opens Test Connection.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the single-threaded apartment for the form that Application.Run
        /// shows.
        /// </summary>
        [STAThread]
        static void Main()
        {
            GlobalParameter.UserID = "DEMO";
            GlobalParameter.OnlineID = "C001";
            GlobalParameter.BranchID = "B001";

            DataSet dsRecord = new DataSet();
            string errmsg = "";
            Download download = new Download();
            if (download.GetAnnouncementContent_Main(ref dsRecord, "Dataset", ref errmsg))
            {
                Console.WriteLine("Announcements:");
                foreach (DataRow row in dsRecord.Tables[0].Rows)
                {
                    Console.WriteLine("  " + row["SUBJECT"] + " (until " + row["ANN_EXPIRED"] + ")");
                }
            }
            else
            {
                Console.WriteLine("Announcements could not be read: " + errmsg);
            }

            Application.Run(new TestConnection());
        }
    }
}
