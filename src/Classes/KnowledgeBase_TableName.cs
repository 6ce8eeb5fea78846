/*
 * Keeps knowledge base table names as public static strings that any code may read or overwrite.
 */
using System.Data.SqlClient;
using DevExpress.XtraEditors;
using SolvoRio.Online_Service.Application_Setting;

namespace SolvoRio.Online_Service.Webservice_Controller.Classes
{
	/// <summary>
	/// KnowLedgeBase Table Name Class with Setting
	/// </summary>
	public class KnowledgeBase_TableName
	{
		public static string Main_Header = "KNOWLEDGEBASE_INFO";
		public static string KnowledgeBase_Key = "KNOWLEDGEBASE";
		public static string KnowledgeBase_Type = "KNOWLEDGEBASE_TYPE";
		/// <summary>
		/// Unlike the other names here, the solution name carries no knowledge base prefix.
		/// </summary>
		public static string KnowledgeBase_Solution = "SOLUTION";

	}
}
