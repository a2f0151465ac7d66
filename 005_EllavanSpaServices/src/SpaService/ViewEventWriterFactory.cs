/*
 * Produces view-event writers for the lazy file data set base class, which supplies the path from
 * the getPath delegate. Each CreateDataSetCore call opens an AuditDataManager on that path and
 * gets a writer stamped with the local current time.
 */
using System;

using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService
{
    class ViewEventWriterFactory : LazyFileDataSetWriterFactory<ViewEvent>
    {
        public ViewEventWriterFactory(Func<string> getPath) : base(getPath)
        {
        }

        protected override IFileDataSetWriter<ViewEvent> CreateDataSetCore(string dataSetPath)
        {
            // A null path is rejected before any AuditDataManager is created.
            if (dataSetPath == null)
            {
                throw new ArgumentNullException(nameof(dataSetPath));
            }

            var auditDataManager = new AuditDataManager(dataSetPath);

            var viewEventWriter = auditDataManager.CreateViewEventWriter(DateTime.Now);

            return viewEventWriter;
        }
    }
}
