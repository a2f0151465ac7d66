/*
 * Adapts a configuration node for a monitored item to the IItemInfo interface. Name comes from an
 * attribute, Id is the node's own name, and the item type is derived from the node type. The
 * constructor pairs the item with an AccountInfo built from its Account child and a default
 * account node, and Dispose releases both the item node and that AccountInfo. Unlike the settings
 * wrappers, this class writes nothing to the node.
 */
using Ellavan.AuditCore;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.NodeHelpers;
using System;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class ItemInfo : IItemInfo, IACNodeCompatible, IDisposable
    {
        private readonly IACNode itemNode;
        private readonly AccountInfo accountInfo;
        public string Name => itemNode.GetAttributeString("Name");
        public string Id => itemNode.Name;
        public IAccountInfo AccountInfo => accountInfo;
        public ItemType ItemType
        {
            get
            {
                string nodeType = itemNode.GetNodeType();
                StringComparer ordinal = StringComparer.Ordinal;
                if (ordinal.Compare(nodeType, Constants.SqlaServerItemType) == 0)
                {
                    return ItemType.Server;
                }
                // Any node type other than exactly "sqlserver" (ordinal comparison) is treated as
                // an availability group, including unknown types.
                return ItemType.AvailabilityGroup;
            }
        }
        public string ItemTypeDescription
        {
            get
            {
                // Maps the derived type to a label: Server gives Database, and every other value
                // gives Replica.
                switch (ItemType)
                {
                    case ItemType.Server:
                        return "Database";
                    default:
                        return "Replica";
                }
            }
        }
        public string AgName
        {
            get
            {
                // A missing AgName attribute yields null rather than an empty string, so absence
                // stays distinguishable from an empty value.
                IACNodeAttribute agNameAttribute = itemNode.CheckAttribute("AgName");
                if (agNameAttribute == null)
                {
                    return null;
                }
                return agNameAttribute.GetString();
            }
        }
        public ItemInfo(IACNode node, IACNode defaultAccountNode)
        {
            itemNode = node;
            accountInfo = CreateAccountInfo(defaultAccountNode);
        }
        private AccountInfo CreateAccountInfo(IACNode defaultAccountNode)
        {
            // The result of CheckChildByName for the Account child is passed on as it is, together
            // with the default account node. AccountInfo decides how a missing child is handled.
            return new AccountInfo(itemNode.CheckChildByName("Account"), defaultAccountNode);
        }
        public IACNode GetNode()
        {
            return itemNode.CloneNode(true);
        }
        public void Dispose()
        {
            ((IDisposable)itemNode)?.Dispose();
            // The constructor always assigns accountInfo, so it is disposed here without a null
            // check.
            accountInfo.Dispose();
        }
    }
}
