namespace SolvoRio.Online_Service.Webservice_Controller.Classes
{
	/// <summary>
	/// Announcement Table Name Class
	/// </summary>
	public class Announcement_TableName
	{
		/// <summary>
		/// Table name for announcement headers.
		/// </summary>
		public static string Main_Header = "ANNOUNCEMENT";

	}
}
