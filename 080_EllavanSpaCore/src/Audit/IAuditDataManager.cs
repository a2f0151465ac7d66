/*
 * Declares a manager that creates file data set writers for four audit record kinds (events,
 * security events, snapshot changes and database changes), each through a DateTime-typed creation
 * policy, and deletes a report.
 */
using System;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    public interface IAuditDataManager :
        IContextCreationPolicy<IFileDataSetWriter<Event>, DateTime>,
        IContextCreationPolicy<IFileDataSetWriter<SecurityEvent>, DateTime>,
        IContextCreationPolicy<IFileDataSetWriter<SnapshotChange>, DateTime>,
        IContextCreationPolicy<IFileDataSetWriter<DatabaseChange>, DateTime>
    {
        void DeleteReport(ReportDataHolder report);
    }
}
