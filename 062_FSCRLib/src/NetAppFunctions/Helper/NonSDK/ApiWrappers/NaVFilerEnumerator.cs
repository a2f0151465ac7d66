/*
 * Lists vfilers with one VFilerListMessage request and finds the vfiler that owns a given IP
 * address.
 */
using System.Collections.Generic;
using System.Net;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class NaVFilerEnumerator : BaseWrapper
    {
        public ICollection<NaVFilerInfo> Enumerate()
        {
            VFilerListMessage msg = new VFilerListMessage();
            ResultMessage resultMessage = this.Connection.WriteRequest(msg);
            VFilerListResultMessage vresult = new VFilerListResultMessage(resultMessage);
            return vresult.VFilers;
        }

        /// <summary>
        /// Sends a fresh list request on every call and scans each vfiler's addresses in order. It
        /// returns the first vfiler with an address equal to ip, or null if none matches; a null ip
        /// throws.
        /// </summary>
        public NaVFilerInfo FindVFilerByIP(IPAddress ip)
        {
            if (ip == null)
            {
                throw new System.ArgumentNullException("ip");
            }
            foreach (NaVFilerInfo vfInfo in this.Enumerate())
            {
                foreach (IPAddress vfInfoIp in vfInfo.IPList)
                {
                    if (ip.Equals(vfInfoIp))
                    {
                        return vfInfo;
                    }
                }
            }
            return null;
        }
    }
}
