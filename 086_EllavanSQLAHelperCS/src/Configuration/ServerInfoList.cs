/*
 * Presents the children of a scope node as IItemInfo objects. It keeps only children accepted by
 * ConfigurationHelper.CheckSqlaItemTypes and wraps each in a new ItemInfo. Each call to
 * GetEnumerator builds new ItemInfo objects. The list holds the scope node and the default account
 * node and disposes both in Dispose.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.Helpers;
using Ellavan.SQLA.Helper.CS.NodeHelpers;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class ServerInfoList : IEnumerable<IItemInfo>, IACNodeCompatible
    {
        private readonly IACNode _node;
        private readonly IACNode _defaultNodeAccount;
       

        public ServerInfoList(
            IACNode node,
            IACNode defaultAccountNode
            )
        {
            _node = node;
            _defaultNodeAccount = defaultAccountNode;
        }

        public IEnumerator<IItemInfo> GetEnumerator()
        {                       
            // Every item gets its own deep clone of the default account node, so items do not
            // share the node held here.
            return new NodeEnumerator<ItemInfo>(
                _node.ChildrenDict.Values.Where(itm=> ConfigurationHelper.CheckSqlaItemTypes(itm)).GetEnumerator(),
                node=> new ItemInfo(node, _defaultNodeAccount.CloneNode(true))
                );
        }

       
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IACNode GetNode()
        {
            return _node.CloneNode(true);
        }

        public void Dispose()
        {
            if (null != _node)
                _node.Dispose();
            if (null != _defaultNodeAccount)
                _defaultNodeAccount.Dispose();
        }
    }
}
