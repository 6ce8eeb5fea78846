using System.Configuration;

namespace SolvoRio.Online_Service.Application_Setting.Web_Service
{
    /// <summary>
    /// Web Service Setting Class, read from the appSettings of the host program's config file
    /// </summary>
    public class Para
    {
        /// <summary>
        /// Address that XML upload files are posted to.
        /// </summary>
        public static string UPLOAD = ConfigurationManager.AppSettings["UPLOAD"];
        /// <summary>
        /// Base address of the host's XML folder, where XML-mode files are downloaded from.
        /// </summary>
        public static string GLEX_XMLURL = ConfigurationManager.AppSettings["GLEX_XMLURL"];
        /// <summary>
        /// Base address of the host's attachment folder.
        /// </summary>
        public static string GLEX_ATTCHURL = ConfigurationManager.AppSettings["GLEX_ATTCHURL"];
    }
}

namespace SolvoRio.Online_Service.Application_Setting.Global
{
    /// <summary>
    /// Global Setting Class, read from the appSettings of the host program's config file
    /// </summary>
    public class Para
    {
        /// <summary>
        /// Source code of this program, which the announcements and news are filtered on.
        /// </summary>
        public static string Source = ConfigurationManager.AppSettings["Source"];
    }
}
