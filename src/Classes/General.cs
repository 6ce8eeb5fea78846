using System;
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraEditors;
using SolvoRio.Online_Service.Application_Setting;

namespace SolvoRio.Online_Service.Webservice_Controller.Classes
{
	/// <summary>
	/// Shared General Class
	/// </summary>
	public class General
	{
		public DataSet DSResponse = new DataSet();

		/// <summary>
		/// AddResponse, used to determined the feedback status for the doc availability 
		/// </summary>
		/// <param name="rowSource">Source Datarow</param>
		/// <param name="dsTarget">Target Dataset</param>
		/// <param name="Module">Module Name Indication (INV, SHI, PKL)</param>
		/// <param name="Status">Response Availability (Avail, Not Avail, Downloaded, Attachment)</param>
		/// <param name="errmsg">Return Message</param>
		/// <returns>Boolean</returns>
		public bool AddResponse(DataRow rowSource, ref DataSet dsTarget, string Module, string Status, ref string errmsg)
		{
			bool Flag = true;
			try
			{
				// The RESPONSE table and its columns are built on first use only, so later calls
				// append rows to the same schema.
				if (!dsTarget.Tables.Contains("RESPONSE"))
				{
					dsTarget.Tables.Add("RESPONSE");
					dsTarget.Tables["RESPONSE"].Columns.Add("ID");
					dsTarget.Tables["RESPONSE"].Columns.Add("DOC_NO");
					dsTarget.Tables["RESPONSE"].Columns.Add("DOC_TYPE");
					dsTarget.Tables["RESPONSE"].Columns.Add("STATUS");
					dsTarget.Tables["RESPONSE"].Columns.Add("UPDATED");
					dsTarget.Tables["RESPONSE"].Columns.Add("REGISTER_USER");
                    dsTarget.Tables["RESPONSE"].Columns.Add("FORWARDING_AGENT");
				}

				DataRow rowTarget = dsTarget.Tables["RESPONSE"].NewRow();
				// ID is left empty here; the row carries no key of its own at this point.
				rowTarget["ID"] = null;
				// Any Module other than INV, SHI or PKL leaves DOC_NO empty but still adds the
				// row.
				switch (Module)
				{
					// Each module reads its document number from a different source column, so
					// rowSource must hold that column or the lookup throws.
					case "INV": rowTarget["DOC_NO"] = rowSource["INV_NO"];
						break;
					case "SHI": rowTarget["DOC_NO"] = rowSource["SI_REF_NO"];
						break;
					case "PKL": rowTarget["DOC_NO"] = rowSource["PACKLIST_NO"];
						break;
				}
				
				rowTarget["DOC_TYPE"]	= Module;
				rowTarget["STATUS"]		= Status;
				// The timestamp is stored as local time text in the current culture's format, not
				// as a DateTime.
				rowTarget["UPDATED"]	= System.DateTime.Now.ToString();
				rowTarget["REGISTER_USER"]= rowSource["REGISTER_USER"];
                rowTarget["FORWARDING_AGENT"]= rowSource["FORWARDING_AGENT"];
				dsTarget.Tables["RESPONSE"].Rows.Add(rowTarget);

			}
			catch (Exception e)
			{
				errmsg = e.Message.ToString();
				Flag = false;
			}
			return Flag;
		}

		/// <summary>
		/// AddDownloadStatus, update the dataset for the downloaded row
		/// </summary>
		/// <param name="rowSource">Source Datarow</param>
		/// <param name="dsTarget">Target Dataset</param>
		/// <param name="Module">Module Name Indication (INV, SHI, PKL, MESSAGE, RESPONSE, ATTACHMENT)</param>
		/// <param name="errmsg">Return Message</param>
		/// <returns>Boolean</returns>
		public bool AddDownloadStatus(DataRow rowSource, ref DataSet dsTarget, string Module, ref string errmsg)
		{
			bool Flag = true;
			try
			{
				// The DOWNLOADED table is created once per dataset; repeated calls add rows
				// without checking for duplicates.
				if (!dsTarget.Tables.Contains("DOWNLOADED"))
				{
					dsTarget.Tables.Add("DOWNLOADED");
					dsTarget.Tables["DOWNLOADED"].Columns.Add("DOC_NO");
					dsTarget.Tables["DOWNLOADED"].Columns.Add("REGISTER_USER");
                    dsTarget.Tables["DOWNLOADED"].Columns.Add("TABLE");
				}

				DataRow rowTarget = dsTarget.Tables["DOWNLOADED"].NewRow();
				// An unknown Module leaves DOC_NO empty, though TABLE still records the module
				// name.
				switch (Module)
				{
					case "INV": rowTarget["DOC_NO"] = rowSource["INV_NO"];
						break;
					case "SHI": rowTarget["DOC_NO"] = rowSource["SI_REF_NO"];
						break;
					case "PKL": rowTarget["DOC_NO"] = rowSource["PACKLIST_NO"];
						break;
                    case "MESSAGE": rowTarget["DOC_NO"] = rowSource["ID"];
				        break;
                    case "RESPONSE": rowTarget["DOC_NO"] = rowSource["ID"];
                        break;
					// Attachments are recorded by their parent key rather than their own ID.
					case "ATTACHMENT": rowTarget["DOC_NO"] = rowSource["PARENT_KEY"];
						break;

				}
				
				rowTarget["REGISTER_USER"]	= rowSource["REGISTER_USER"];
                // TABLE holds the module code, which identifies which kind of record the DOC_NO
                // belongs to.
                rowTarget["TABLE"]      = Module;
				dsTarget.Tables["DOWNLOADED"].Rows.Add(rowTarget);
			}
			catch (Exception e)
			{
				errmsg = e.Message.ToString();
				Flag = false;
			}
			return Flag;
		}

	}
}
