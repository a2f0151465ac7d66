/*
 * Callback for comparison errors on server change items in a snapshot.
 */
using Ellavan.Spa.Common.Data;

using Ellavan.SharePoint.Audit.Services.Interfaces;


namespace Ellavan.Spa.Core.Audit.Snapshot
{
    public interface ICompareServerItemErrorHandler
    {
        void OnCompareError(ChangeItem<ServerData> item);
    }
}
