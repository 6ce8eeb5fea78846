/*
 * Keeps the issue header and response table names as static strings.
 */
namespace SolvoRio.Online_Service.Webservice_Controller.Classes
{
	public class Issue_Report_TableName
	{
		public static string Main_Header = "ISSUE_HEADER";
		public static string Response = "ISSUE_RESPONSE";
	}
}
