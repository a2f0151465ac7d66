/*
 * Creates security event writers for a folder. The constructor hands a path getter to the base
 * factory. CreateDataSetCore rejects a null folder, opens an AuditDataManager there and starts a
 * writer for the current local time.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Audit;

namespace Ellavan.Spa.Services.SpaService
{
    internal class SecurityEventWriterFactory : LazyFileDataSetWriterFactory<SecurityEvent>
    {
        public SecurityEventWriterFactory(Func<string> getPath) : base(getPath)
        {
        }


        protected override IFileDataSetWriter<SecurityEvent> CreateDataSetCore(string folderPath) {
            if (folderPath == null) {
                throw new ArgumentNullException(nameof(folderPath));
            }
            var auditDataManager = new AuditDataManager(folderPath);
            return auditDataManager.CreateSecurityEventWriter(DateTime.Now);
        }

    }
}
