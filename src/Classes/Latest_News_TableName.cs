namespace SolvoRio.Online_Service.Webservice_Controller.Classes
{
	/// <summary>
	/// Latest News Table Name Class
	/// </summary>
	public class Latest_News_TableName
	{
		/// <summary>
		/// Table name for latest news headers.
		/// </summary>
		public static string Main_Header = "LATEST_NEWS";

	}
}
