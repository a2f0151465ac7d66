/*
 * Supplies writers that put audit Event records into a file-backed data set, taking the path from
 * the delegate handed to the lazy base factory.
 */
using System;
using Ellavan.Spa.Common.Core;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Audit;

namespace Ellavan.Spa.Services.SpaService
{
    class AuditEventWriterFactory : LazyFileDataSetWriterFactory<Event>
    {
        public AuditEventWriterFactory(Func<string> getPath) : base(getPath)
        {
        }

        protected override IFileDataSetWriter<Event> CreateDataSetCore(string path)
        {
            // A null path throws here; otherwise a writer opened on that path is stamped with the
            // current local time.
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            var dataManager = new AuditDataManager(path);
            return dataManager.CreateAuditEventWriter(DateTime.Now);
        }
    }
}
