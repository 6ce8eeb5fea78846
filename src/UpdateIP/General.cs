/*
 * Looks up this machine's addresses by its host name and takes the first IPv4 one. It has the host
 * store that address in ONLINE_USER.IP_ADDRESS for the row of GlobalParameter.OnlineID, by sending
 * a parameterised UPDATE through the ServiceSP proxy's GetDataInDataset. The proxy call's result
 * is returned, and any exception on the way gives false.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using SolvoRio.Library_Resources;

namespace SolvoRio.Online_Service.UpdateIP
{
    /// <summary>
    /// Records the IP address of this machine against the online ID on the host
    /// </summary>
    public class General
    {
        public ServiceSP websvr = new ServiceSP();

        /// <summary>
        /// Update the IP address of GlobalParameter.OnlineID
        /// </summary>
        /// <returns>Success of Operation</returns>
        public bool UpdateIP()
        {
            string errmsg = "";
            DataSet dsRecord = new DataSet();
            try
            {
                // Stays empty when the machine has no IPv4 address, and the UPDATE then still runs
                // with an empty address.
                string sIP = "";
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        sIP = address.ToString();
                        break;
                    }
                }

                SqlParameter[] Parameters = new SqlParameter[2];
                Parameters[0] = new SqlParameter();
                Parameters[0].ParameterName = "@IP_ADDRESS";
                Parameters[0].Value = sIP;
                Parameters[1] = new SqlParameter();
                Parameters[1].ParameterName = "@ONLINE_ID";
                Parameters[1].Value = GlobalParameter.OnlineID;

                return websvr.GetDataInDataset(ref dsRecord, "UPDATE ONLINE_USER SET IP_ADDRESS=@IP_ADDRESS WHERE ONLINE_ID=@ONLINE_ID", Parameters, ref errmsg);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
