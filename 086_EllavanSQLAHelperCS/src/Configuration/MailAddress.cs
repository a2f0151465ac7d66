/*
 * Wraps a mail address node with Enabled and Address properties that read and write its attributes
 * directly. The constructor runs Prepare, which sets the node type to MailAddress and adds Enabled
 * false and an empty Address only where they are missing, so a new address starts disabled.
 * GetNode returns a CloneNode result, which MailAddressList adds.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class MailAddress : IACNodeCompatible, IDisposable
    {
        private IACNode addressNode;
        public bool Enabled
        {
            get
            {
                return addressNode.GetAttributeBool("Enabled");
            }
            set
            {
                addressNode.SetAttribute("Enabled", value);
            }
        }
        public string Address
        {
            get
            {
                return addressNode.GetAttributeString("Address");
            }
            set
            {
                addressNode.SetAttribute("Address", value);
            }
        }
        public MailAddress(IACNode node)
        {
            addressNode = node;
            Prepare();
        }
        private void Prepare()
        {
            // Only the node type is forced here. The node's Name is left as it is.
            if (!addressNode.NodeType.Equals("MailAddress"))
            {
                addressNode.NodeType = "MailAddress";
            }
            if (addressNode.CheckAttribute("Enabled") == null)
            {
                addressNode.SetAttribute("Enabled", false);
            }
            if (addressNode.CheckAttribute("Address") == null)
            {
                addressNode.SetAttribute("Address", string.Empty);
            }
        }
        public IACNode GetNode()
        {
            return addressNode.CloneNode(true);
        }
        public void Dispose()
        {
            if (addressNode != null)
            {
                addressNode.Dispose();
            }
        }
    }
}
