using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Emails = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.Emails;
using ScopeItem = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.AuditedSystems.Item.ScopeItems.Item;

namespace Ellavan.Spa.Common.Core.Configurations
{
    /// <summary>
    /// Reads and writes the settings every collector shares (report recipients, the item's
    /// account) and the node rules the collectors' helpers build on. A Load keeps the value
    /// already on the target where the store has none.
    /// </summary>
    public class ConfigurationHelper
    {
        /// <summary>
        /// The scope item of the collector whose audited item is itemValue; null when there is
        /// none, unless itemsRequired, which throws.
        /// </summary>
        protected IACNode GetItemNode(ICollectorNode node, string itemValue, bool itemsRequired)
        {
            ICollection<IACNode> items = node.GetItemNodes(itemValue);
            IACNode result = items.FirstOrDefault();
            foreach (IACNode other in items.Skip(1))
                other.Dispose();
            if (result == null && itemsRequired)
                result.Validate();
            return result;
        }

        /// <summary>
        /// False for a missing node, which throws instead when itemsRequired.
        /// </summary>
        protected static bool IsProcessingNode(IACNode node, bool itemsRequired)
        {
            if (node == null && itemsRequired)
                node.Validate();
            return node != null;
        }

        protected static bool GetAttributeBoolCore(IACNode node, string name, bool itemsRequired, bool defaultValue)
        {
            return IsProcessingNode(node, itemsRequired) ? node.GetAttributeBool(name, itemsRequired, defaultValue) : defaultValue;
        }

        /// <summary>
        /// Item nodes of a stored collection are named by their Guid keys.
        /// </summary>
        protected static bool IsCollectionNode(IACNode node)
        {
            Guid key;
            return Guid.TryParse(node.Name, out key);
        }

        /// <summary>
        /// The items of source keyed as target keys an equal item, else by keySelector; items of
        /// target that source lacks are left out.
        /// </summary>
        /// <summary>
        /// The collector's workstation (logon) setting.
        /// </summary>
        public static bool CollectWorkstation(ICollectorNode node, bool itemsRequired, bool defaultValue)
        {
            using (IACNode workstation = node.GetWorkstationNode(false))
            {
                return GetAttributeBoolCore(workstation, InstanceSettingsTemplate<Workstation>.GetDefault().Enabled, itemsRequired, defaultValue);
            }
        }

        public static IDictionary<Guid, T> CopyItems<T>(IEnumerable<T> source, IDictionary<Guid, T> target, Func<T, Guid> keySelector)
        {
            var result = new Dictionary<Guid, T>();
            foreach (T item in source)
            {
                Guid key = keySelector(item);
                foreach (KeyValuePair<Guid, T> stored in target)
                {
                    if (Equals(stored.Value, item))
                    {
                        key = stored.Key;
                        break;
                    }
                }
                result[key] = item;
            }
            return result;
        }

        /// <summary>
        /// The managed object's display name, else its node name.
        /// </summary>
        public string GetManagedObjectName(IManagedObjectNode node)
        {
            using (IACNode source = node.GetNode())
            {
                return source.GetAttributeString(ManagedObjects.Item.DisplayName, node.ManagedObjectName);
            }
        }

        public void Load(IManagedObjectNode source, ReportConfiguration dest)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (dest == null) throw new ArgumentNullException(nameof(dest));

            using (IACNode node = source.GetEmailsNode())
            {
                node.Deserialize(dest.Recipients, recipient => new Recipient
                {
                    Email = recipient.GetAttributeString(Emails.Item.Email),
                    Enabled = recipient.GetAttributeBool(Emails.Item.Enabled, false)
                });
            }
        }

        public void Save(IACNode dest, IDictionary<Guid, Recipient> recipients)
        {
            dest.Serialize(recipients, (node, recipient) =>
            {
                node.SetAttribute(Emails.Item.Email, recipient.Email);
                node.SetAttribute(Emails.Item.Enabled, recipient.Enabled);
            }, IsCollectionNode);
        }

        public void Load(ICollectorItemNode source, Account dest)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (dest == null) throw new ArgumentNullException(nameof(dest));

            using (IACNode node = source.GetAccountNode())
            {
                if (node == null)
                    return;
                dest.UserName = node.GetAttributeString(ScopeItem.Account.UserName, dest.UserName);
                dest.Password = node.GetAttributeString(ScopeItem.Account.Password, dest.Password);
            }
        }
    }
}
