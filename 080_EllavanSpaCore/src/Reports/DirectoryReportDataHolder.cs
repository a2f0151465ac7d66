/*
 * Gives a report's event data a location in a single folder on disk. Every storage operation
 * builds a fresh DirectoryDataStorage from the current _Folder, so no storage object is kept
 * between calls. Because of that, the folder string is the only state here, and the methods that
 * relocate data must update it once the move succeeds. The base class supplies the file templates
 * and reading logic, while this class only says where the files live.
 */
using System;
using System.Globalization;
using Common.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Reports
{
    public class DirectoryReportDataHolder : ReportDataHolder
    {
        public DirectoryReportDataHolder(
            string folder,
            FileSystemObjectNameGenerator.FileParameters auditEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters securityEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters viewEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters snapshotChangesFileNameTemplate,
            DataSetAccessorFactory dataSetAccessorFactory)
            : base(auditEventFileTemplate, securityEventFileTemplate, viewEventFileTemplate, snapshotChangesFileNameTemplate, dataSetAccessorFactory)
        {
            _Folder = folder;
        }

        /// <summary>
        /// Double dispatch: the visitor gets this concrete type, so its overload for directory
        /// holders is the one that runs.
        /// </summary>
        public override void Accept(IReportDataHolderVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        /// <summary>
        /// Moves the storage first and updates _Folder afterwards. If _Folder were changed first,
        /// GetDirectoryDataStorage would build storage at the destination rather than at the data.
        /// If the move throws, _Folder keeps the old path.
        /// </summary>
        public void MoveTo(string newFolder)
        {
            _log.DebugFormat(CultureInfo.InvariantCulture, "MoveTo {0}", newFolder);
            GetDirectoryDataStorage().MoveTo(newFolder);
            _Folder = newFolder;
        }

        public string GetFolder()
        {
            return _Folder;
        }

        public override void Delete()
        {
            _log.DebugFormat(CultureInfo.InvariantCulture, "Delete {0}", _Folder);
            base.Delete();
        }

        #region Private members

        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Unlike MoveTo, the new folder is read back from the storage object after the helper
        /// moves it. The helper is given path2 rather than a final folder, so the resulting
        /// location comes from the helper and storage, not from this argument.
        /// </summary>
        internal void ChangeParentFolder(string path2)
        {
            var helper = new DataStorageMoveHelper(path2);
            var directoryDataStorage = GetDirectoryDataStorage();
            helper.Move(directoryDataStorage);
            _Folder = directoryDataStorage.GetFolder();
        }

        protected override IDataStorage<string, long> GetDataStorage()
        {
            return GetDirectoryDataStorage();
        }

        private DirectoryDataStorage GetDirectoryDataStorage()
        {
            // A new instance on each call, bound to whatever _Folder holds at that moment.
            return new DirectoryDataStorage(_Folder, DataSetAccessorFactory);
        }

        private string _Folder;

        #endregion
    }
}
