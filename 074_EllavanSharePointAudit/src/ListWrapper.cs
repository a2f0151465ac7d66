/*
 * Pairs a SharePoint list with its ListKey, handing the list to the WrapperTemplate base and
 * keeping the key read-only.
 */
using Microsoft.SharePoint;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
  internal class ListWrapper : WrapperTemplate<SPList>
  {
    public ListWrapper(ListKey key, SPList list)
      : base(list)
    {
      Key = key;
    }

    public ListKey Key { get; private set; }
  }
}
