/*
 * A small window whose Test Now button checks that the host answers, by asking a Download object
 * for the Country table over XML and listing each step with a timestamp. The check runs on a
 * background thread that locks the shared Download instance, so tests never overlap. UpdateUI
 * passes each line to the UI thread through Invoke.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SolvoRio.Online_Service.Webservice_Controller.Classes;
using SolvoRio.Online_Service.Webservice_Controller.Properties;
using System.Threading;
using System.Data;
using System.Drawing;

using System.Text;

using DevExpress.XtraEditors;

namespace SolvoRio.Online_Service.Webservice_Controller
{
	/// <summary>
	/// Window that tests the connection to the web service host.
	/// </summary>
	public class TestConnection : System.Windows.Forms.Form
	{
        /// <summary>
        /// Lets a worker thread hand a line to UpdateUIHelper through Invoke.
        /// </summary>
        private delegate void UpdateUIDelegate(string value);
        Download DORVORIO_Download = new Download();
        /// <summary>
        /// Every test fills this through ref; nothing here reads it afterwards.
        /// </summary>
        DataSet DBDataset = new DataSet();

        private System.Windows.Forms.ListBox listBox1;
        private DevExpress.XtraEditors.SimpleButton butTest;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.SimpleButton butExit;
        private DevExpress.XtraEditors.GroupControl groupControl_State;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TestConnection()
		{    
            // This setting is process-wide: later POSTs from any code send the body without
            // waiting for a 100 Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;
            
            
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.butTest = new DevExpress.XtraEditors.SimpleButton();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.butExit = new DevExpress.XtraEditors.SimpleButton();
            this.groupControl_State = new DevExpress.XtraEditors.GroupControl();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl_State)).BeginInit();
            this.groupControl_State.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(5, 23);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(335, 251);
            this.listBox1.TabIndex = 1;
            // 
            // butTest
            // 
            this.butTest.Image = global::SolvoRio.Online_Service.Webservice_Controller.Properties.Resources.flash;
            this.butTest.Location = new System.Drawing.Point(13, 32);
            this.butTest.Name = "butTest";
            this.butTest.Size = new System.Drawing.Size(99, 34);
            this.butTest.TabIndex = 2;
            this.butTest.Text = "Test Now";
            this.butTest.Click += new System.EventHandler(this.butTest_Click);
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl1.Controls.Add(this.butExit);
            this.groupControl1.Controls.Add(this.butTest);
            this.groupControl1.Location = new System.Drawing.Point(353, 2);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(126, 138);
            this.groupControl1.TabIndex = 3;
            // 
            // butExit
            // 
            this.butExit.Image = global::SolvoRio.Online_Service.Webservice_Controller.Properties.Resources.exit;
            this.butExit.Location = new System.Drawing.Point(14, 73);
            this.butExit.Name = "butExit";
            this.butExit.Size = new System.Drawing.Size(99, 34);
            this.butExit.TabIndex = 3;
            this.butExit.Text = "Exit";
            this.butExit.Click += new System.EventHandler(this.butExit_Click);
            // 
            // groupControl_State
            // 
            this.groupControl_State.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl_State.Controls.Add(this.listBox1);
            this.groupControl_State.Location = new System.Drawing.Point(2, 2);
            this.groupControl_State.Name = "groupControl_State";
            this.groupControl_State.Size = new System.Drawing.Size(345, 284);
            this.groupControl_State.TabIndex = 4;
            this.groupControl_State.Text = "Status";
            // 
            // TestConnection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(491, 295);
            this.ControlBox = false;
            this.Controls.Add(this.groupControl_State);
            this.Controls.Add(this.groupControl1);
            this.Name = "TestConnection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Test Connection";
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl_State)).EndInit();
            this.groupControl_State.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        private void butTest_Click(object sender, EventArgs e)
        {
            // The test runs on a thread of its own, so that the window stays live and shows each
            // line as it comes; a click during a test starts the next one when that one has ended.
            new Thread(delegate()
            {
                try
                {
                    lock (DORVORIO_Download)
                    {
                        String msg="";
                        UpdateUI("Connection Test Started");
                        // The pauses only space out the lines; three of them run in each test,
                        // adding three seconds.
                        Thread.Sleep(1000);
                        UpdateUI("Establishing Connection...");

                        // Success rests on the returned bool alone; msg is filled but never shown.
                        if (DORVORIO_Download.GetTableCodeWithoutSave(ref DBDataset, "Country", "XML", "", ref msg))
                        {
                            UpdateUI("Connection Established.");
                            Thread.Sleep(1000);
                            UpdateUI("Connection to Host Status : OK");
                        }
                        else
                        {
                            UpdateUI("Connection Failed.");
                            Thread.Sleep(1000);
                            UpdateUI("Connection to Host Status : Failed");
                        }
                        Thread.Sleep(1000);
                        UpdateUI("Connection Test Ended");
                    }
                }
                catch (InvalidOperationException)
                {
                    // The window was closed during the test: no line is left to show.
                }
            }) { IsBackground = true }.Start();
        }

        private void butExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Thread Safe UI Update
        void UpdateUI(string value)
        {
            if (this.InvokeRequired)
            {
                UpdateUIDelegate d = new UpdateUIDelegate(UpdateUIHelper);
                // Invoke blocks the test thread until the line has been added, so the lines appear
                // in order.
                this.Invoke(d, new object[] { value });
            }
            else
                UpdateUIHelper(value);

        }
        void UpdateUIHelper(string value)
        {
            value = "[" + System.DateTime.Now.ToString() + "]  " + value;
            // The list shows each StringBuilder through its ToString; items from earlier tests are
            // kept.
            this.listBox1.Items.Add(new StringBuilder(value));
            // Selecting the newest item scrolls it into view.
            this.listBox1.SelectedIndex = this.listBox1.Items.Count - 1;
        }
        #endregion
	}

	
}
