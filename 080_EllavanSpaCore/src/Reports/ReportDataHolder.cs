/*
 * Base class for a report's data, stored as files grouped by event kind. Each operation asks the
 * subclass for a data storage object through GetDataStorage and calls that object straight away.
 * This lets the subclass pick the location, for example a folder, while this class keeps the
 * file-name templates and the serializers. The audit, security and view events are read with a
 * plain JSON serializer. Snapshot changes need a DataContractJsonSerializer set up with a
 * surrogate and its known types. The same class serves callers through three interfaces: as a
 * holder a visitor can reach, as a source of typed event data, and as a file store.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Legacy;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Properties;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Reports
{
    public abstract class ReportDataHolder : IReportDataHolder, IReportData<string, long>, IFileStorage
    {
        #region Abstract

        /// <summary>
        /// Called once for every public operation, so an implementation may return a new object
        /// each time. It should reflect the holder's current location.
        /// </summary>
        protected abstract IDataStorage<string, long> GetDataStorage();

        public abstract void Accept(IReportDataHolderVisitor visitor);

        #endregion

        protected ReportDataHolder(
            FileSystemObjectNameGenerator.FileParameters auditEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters securityEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters viewEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters snapshotChangesFileNameTemplate,
            DataSetAccessorFactory dataSetAccessorFactory
            )
        {
            _auditEventFileTemplate = auditEventFileTemplate;
            _securityEventFileTemplate = securityEventFileTemplate;
            _viewEventFileTemplate = viewEventFileTemplate;
            _snapshotChangesFileNameTemplate = snapshotChangesFileNameTemplate;
            _dataSetAccessorFactory = dataSetAccessorFactory;
        }

        /// <summary>
        /// A null or empty name is rejected before any storage is built. The move flag is passed on
        /// to the storage unchanged.
        /// </summary>
        public void AddFileToReport(string fileName, bool move)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(Resources.InvalidFileNameMessage, "fileName");
            }
            GetDataStorage().AddFileToStorage(fileName, move);
        }

        /// <summary>
        /// An explicit interface implementation, so callers that only hold an IFileStorage get the
        /// same validation as AddFileToReport.
        /// </summary>
        void IFileStorage.AddFile(string fileName, bool move)
        {
            AddFileToReport(fileName, move);
        }

        /// <summary>
        /// Each getter pairs one kind of record with its own file-name template and serializer. All
        /// of them use the default text traits.
        /// </summary>
        public IEnumerable<DataStorageItem<string, Event, long>> GetAuditEvents()
        {
            return GetDataStorage().GetDataAccessors<Event>(_auditEventFileTemplate, GetJsonObjectSerializer<Event>(), DataSetUtils.GetDefaultTextTraits());
        }

        public IEnumerable<DataStorageItem<string, SecurityEvent, long>> GetSecurityEvents()
        {
            return GetDataStorage().GetDataAccessors<SecurityEvent>(_securityEventFileTemplate, GetJsonObjectSerializer<SecurityEvent>(), DataSetUtils.GetDefaultTextTraits());
        }

        public IEnumerable<DataStorageItem<string, ViewEvent, long>> GetViewEvents()
        {
            return GetDataStorage().GetDataAccessors<ViewEvent>(_viewEventFileTemplate, GetJsonObjectSerializer<ViewEvent>(), DataSetUtils.GetDefaultTextTraits());
        }

        public IEnumerable<DataStorageItem<string, SnapshotChange, long>> GetSnapshotChanges()
        {
            return GetDataStorage().GetDataAccessors<SnapshotChange>(_snapshotChangesFileNameTemplate, GetObjectSerializer(), DataSetUtils.GetDefaultTextTraits());
        }

        public virtual void Create()
        {
            GetDataStorage().Create();
        }

        public virtual bool Exists
        {
            get { return GetDataStorage().Exists; }
        }

        public virtual void Delete()
        {
            GetDataStorage().Delete();
        }

        protected DataSetAccessorFactory DataSetAccessorFactory
        {
            get { return _dataSetAccessorFactory; }
        }

        protected static IObjectSerializer<T> GetJsonObjectSerializer<T>() where T : class
        {
            return new JsonObjectSerializer<T>();
        }

        /// <summary>
        /// The surrogate must report its custom types into the collection before the serializer is
        /// built, because the serializer takes the known types only at construction. The arguments
        /// are: no practical limit on items in the object graph, extension data not ignored, and
        /// type information not always emitted.
        /// </summary>
        internal static IObjectSerializer<SnapshotChange> GetObjectSerializer()
        {
            IDataContractSurrogate dataContractSurrogate = new SnapshotChangeDataContractSurrogateFactory().Create();
            var collection = new Collection<Type>();
            dataContractSurrogate.GetKnownCustomDataTypes(collection);
            var dataContractJsonSerializer = new DataContractJsonSerializer(
                typeof(SnapshotChange),
                collection,
                Int32.MaxValue,
                false,
                dataContractSurrogate,
                false);
            return new JsonObjectSerializer<SnapshotChange>(dataContractJsonSerializer);
        }

        private readonly DataSetAccessorFactory _dataSetAccessorFactory;

        private readonly FileSystemObjectNameGenerator.FileParameters _auditEventFileTemplate;
        private readonly FileSystemObjectNameGenerator.FileParameters _securityEventFileTemplate;
        private readonly FileSystemObjectNameGenerator.FileParameters _viewEventFileTemplate;
        private readonly FileSystemObjectNameGenerator.FileParameters _snapshotChangesFileNameTemplate;
    }
}
