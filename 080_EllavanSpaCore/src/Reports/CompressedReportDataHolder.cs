/*
 * A report data holder backed by one compressed file whose current name it keeps in a field. Every
 * storage access builds a fresh CompressedDataStorage over that name, so after a move the field
 * has to be updated, or later reads would look at the old path. Moves go through the storage
 * object, while Delete removes the file by name directly.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using System;
using Ellavan.Spa.Common.Data.Audit;
using System.Runtime.Serialization.Json;
using Common.Logging;
using System.Globalization;

namespace Ellavan.Spa.Core.Reports
{
    public class CompressedReportDataHolder : ReportDataHolder
    {
        string fileName;
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        public CompressedReportDataHolder( string fileName,
            FileSystemObjectNameGenerator.FileParameters auditEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters securityEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters viewEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters changesFileNameTemplate,
            DataSetAccessorFactory dataSetAccessorFactory) : 
            base(auditEventFileTemplate, securityEventFileTemplate, viewEventFileTemplate, changesFileNameTemplate, dataSetAccessorFactory)
        {
             // The only state; GetStorage reads it on every call, and only MoveTo and
             // ChangeParentFolder replace it.
             this.fileName = fileName;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public override void Accept(IReportDataHolderVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            // Visitor double dispatch; a null visitor throws ArgumentNullException.
            visitor.Visit(this);
        }

        public void MoveTo(string newFileName)
        {
            logger.DebugFormat(CultureInfo.InvariantCulture, "Moving data file '{0}'", newFileName);
            var storage = GetStorage();

            storage.MoveTo(newFileName);

            // Updated only after the storage move returns, so a failed move leaves the old name in
            // place.
            fileName = newFileName;
        }

        public override void Delete()
        {
            logger.DebugFormat(CultureInfo.InvariantCulture, "Deleting compressed report '{0}'", fileName);
            FileUtils.DeleteFile(fileName, true);
        }

        internal void ChangeParentFolder(string newParentFolder)
        {
            var moveHelper = new DataStorageMoveHelper(newParentFolder);

            var storage = GetStorage();

            moveHelper.Move(storage);

            // The name is read back from the storage because the move helper decides the new path.
            fileName = storage.GetFileName();
        }

        protected override IDataStorage<string, long> GetDataStorage()
        {
            return GetStorage();
        }

        private CompressedDataStorage GetStorage()
        {
            var result = new CompressedDataStorage(fileName, DataSetAccessorFactory);

            return result;
        }
    }
}
