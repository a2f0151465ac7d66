/*
 * Reports snapshot comparison failures for farm, feature, solution, server, web application,
 * permission policy and site items. Every overload hands a fixed event id and the change item to
 * one generic method, which does nothing when the item is comparable. Otherwise it gathers the
 * load errors of the partially loaded sides, picks one item Id, and writes the joined message to
 * the class logger and, as an event, to the data writer given at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Core.Logging;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    internal class CompareSnapshotItemErrorHandler :
        ICompareSnapshotItemErrorHandler,
        ICompareFarmItemErrorHandler,
        ICompareServerItemErrorHandler,
        ICompareWebApplicationErrorHandler,
        ICompareSiteItemErrorHandler
    {
        private static readonly global::Common.Logging.ILog m_logger = global::Common.Logging.LogManager.GetCurrentClassLogger();
        private readonly IDataSetWriter<LogEventInfo> DataWriter;

        public CompareSnapshotItemErrorHandler(IDataSetWriter<LogEventInfo> dataSource)
        {
            DataWriter = dataSource;
        }

        public void OnCompareError(ChangeItem<FarmData> item)
        {
            // Each overload passes its own fixed number as the event id, so the written event
            // differs by the kind of snapshot item.
            this.LogSnapshotDataError(1267, item);
        }

        public void OnCompareError(ChangeItem<FeatureData> item)
        {
            this.LogSnapshotDataError(1270, item);
        }

        public void OnCompareError(ChangeItem<SolutionData> item)
        {
            this.LogSnapshotDataError(1271, item);
        }

        public void OnCompareError(ChangeItem<ServerData> item)
        {
            this.LogSnapshotDataError(1273, item);
        }

        public void OnCompareError(ChangeItem<WebAppData> item)
        {
            this.LogSnapshotDataError(1268, item);
        }

        public void OnCompareError(ChangeItem<PermissionPolicyData> item)
        {
            this.LogSnapshotDataError(1272, item);
        }

        public void OnCompareError(ChangeItem<SiteData> item)
        {
            this.LogSnapshotDataError(1269, item);
        }

        private void LogSnapshotDataError<T>(int id, ChangeItem<T> item)
            where T : SharePoint.Audit.Services.Interfaces.ObjectIdentifier
        {
            // Items where no side is partially loaded produce no log at all.
            if (!item.IsComparable())
            {
                var errors = new List<string>();
                if (item.OldValue != null)
                {
                    // A null LoadError becomes an empty string and still takes a slot in the join:
                    // old error "timeout" with a null new error gives "timeout; ".
                    if (item.OldValue.IsPartiallyLoad) errors.Add(item.OldValue.LoadError ?? string.Empty);
                }
                if (item.NewValue != null)
                {
                    if (item.NewValue.IsPartiallyLoad) errors.Add(item.NewValue.LoadError ?? string.Empty);
                }

                // Both sides with the same Id use that Id; differing Ids fall through to the old
                // value's Id; a new value alone uses its own Id; both null logs nothing.
                if (item.OldValue != null &&
                    item.NewValue != null &&
                    item.OldValue.Id == item.NewValue.Id)
                {
                    LogComparisonError(id, item.NewValue.Id, errors);
                    return;
                }
                else if (item.OldValue != null)
                {
                    LogComparisonError(id, item.OldValue.Id, errors);
                    return;
                }
                else if (item.NewValue != null)
                {
                    LogComparisonError(id, item.NewValue.Id, errors);
                    return;
                }
            }
        }


        private void LogComparisonError(int id, Guid itemId, IEnumerable<string> errors)
        {
            // Two partial sides with no messages yield "; " as the message.
            var msg = string.Join(@"; ", errors.ToArray());
            m_logger.ErrorFormat(CultureInfo.InvariantCulture, @"Error to load snapshot item {0}: {1}", itemId.ToString(), msg);
            LogUtils.LogEvent(DataWriter, EventsHelper.GetSnapshotCompareDataError(id, itemId, msg));
        }
    }
}
