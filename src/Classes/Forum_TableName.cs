/*
 * Keeps forum table names as public static strings; since they are not readonly, any caller can
 * reassign them at runtime.
 */
namespace SolvoRio.Online_Service.Webservice_Controller.Classes
{
	/// <summary>
	/// Forum Table Name Class
	/// </summary>
	public class Forum_TableName
	{
		public static string Forum = "FORUM";
		public static string Category = "CATEGORY";
		public static string Main_Topic = "MAIN_TOPIC";
		public static string Content = "TOPIC_CONTENT";
	}
}
