/*
 * Pairs a network credential with display information for one item; both stay null until assigned.
 */
using Ellavan.WSA.Common;
using System.Net;

namespace SCMLib.HostImpl
{
    internal class ItemInfo
    {
        private NetworkCredential key = null;

        public NetworkCredential Credential
        {
            get { return key; }
            set { key = value; }
        }
        private ItemDisplayInfo value = null;

        public ItemDisplayInfo Displayinfo
        {
            get { return value; }
            // this.value is needed because the parameter shadows the field.
            set { this.value = value; }
        }
    }
}
