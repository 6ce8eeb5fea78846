namespace SolvoRio.Library_Resources
{
    /// <summary>
    /// Global Parameter Class, set by the host program after its user logs in
    /// </summary>
    public class GlobalParameter
    {
        /// <summary>
        /// Login user, online account ID of this client and its branch; empty until set.
        /// </summary>
        public static string UserID = "";
        public static string OnlineID = "";
        public static string BranchID = "";
    }
}
