using System;
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Common.ScopeProvider
{
    /// <summary>
    /// The account of a scope item: its own Account node, or the managed object's default account
    /// when the item has none or asks for the default (DefaultAccount, as in the sibling products'
    /// account nodes).
    /// </summary>
    public class AccountInfo : IAccountInfo, IDisposable
    {
        private IACNode acNode;

        public AccountInfo(IACNode accountNode, IACNode defaultAccountNode)
        {
            // A deep clone is kept either way; the constructor takes ownership of both inputs.
            acNode = (accountNode == null || accountNode.GetAttributeBool("DefaultAccount", false))
                ? defaultAccountNode.CloneNode(true)
                : accountNode.CloneNode(true);
            accountNode?.Dispose();
            defaultAccountNode.Dispose();
        }

        /// <summary>
        /// An account node of its own (a collector's stored account); the account takes it over.
        /// </summary>
        public AccountInfo(IACNode accountNode)
        {
            acNode = accountNode;
        }

        /// <summary>
        /// The default account of a managed object: its streams node, as the scope provider's items
        /// fall back to.
        /// </summary>
        public static AccountInfo GetAccountInfoSettings(string managedObjectGuid)
        {
            IConfigServer cs = ConfigServerFactory.GetInstance();
            using (IACNode streams = cs.RetrieveByPath("monitoringobjects/" + managedObjectGuid + "/streams"))
            {
                return new AccountInfo(null, streams.CloneNode(true));
            }
        }

        /// <summary>
        /// A copy of the account's node, to be stored elsewhere.
        /// </summary>
        public IACNode GetNode()
        {
            return acNode.CloneNode(true);
        }

        public string UserName => acNode.GetAttributeString("UserName", string.Empty);

        public string Password => acNode.GetAttributeString("Password", string.Empty);

        public void Dispose()
        {
            acNode?.Dispose();
        }
    }
}
