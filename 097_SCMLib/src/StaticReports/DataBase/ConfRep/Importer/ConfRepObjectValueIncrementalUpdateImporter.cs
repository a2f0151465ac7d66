/*
 * Writes configuration-repository object values in an incremental-update session opened for the
 * given update time, passing each value straight to the bulk data manager without tracking it. At
 * EndImport it switches the hidden state for every item and computer pair in the map given to the
 * constructor, deletes hidden objects, stores the update time on the session and ends the bulk
 * operation. The pairs switched therefore come from that map, not from the values actually
 * written. Only the write loop checks for cancellation.
 */
namespace SCMLib.StaticReports.DataBase.ConfRep.Importer
{
    using System;
    using System.Collections.Generic;

    using SCMLib.StateInTime.Library.EllavanLogging;
    using SCMLib.StateInTime.StateInTimeUpload;

    public class ConfRepObjectValueIncrementalUpdateImporter : IConfRepObjectValueImporter
    {
        private bool _disposed;

        private IConfRepSession _session;

        private readonly DateTime _utcUpdateDateTime;

        private readonly ITraceLogger _trace;

        private readonly IBulkDataManager _bulkDataManager;

        private readonly Ellavan.WSA.Common.ICancellationToken _cancellationToken;

        /// <summary>
        /// Item name mapped to its computer names; this map alone decides which pairs EndImport
        /// switches, and it is read only at that point.
        /// </summary>
        private readonly IDictionary<string, IEnumerable<string>> _updatingItemToComputersMap;

        public ConfRepObjectValueIncrementalUpdateImporter(
            DateTime updateDateTime,
            IDictionary<string, IEnumerable<string>> updatingItemToComputersMap,
            IBulkDataManager bulkDataManager,
            ITraceLogger trace,
            Ellavan.WSA.Common.ICancellationToken cancellationToken)
        {
            if (trace == null)
            {
                throw new ArgumentNullException(nameof(trace));
            }

            if (bulkDataManager == null)
            {
                throw new ArgumentNullException(nameof(bulkDataManager));
            }

            if (updatingItemToComputersMap == null)
            {
                throw new ArgumentNullException(nameof(updatingItemToComputersMap));
            }

            if (cancellationToken == null)
            {
                throw new ArgumentNullException(nameof(cancellationToken));
            }

            this._trace = trace;
            // Stored as passed, without any time-zone conversion.
            this._utcUpdateDateTime = updateDateTime;
            this._bulkDataManager = bulkDataManager;
            this._cancellationToken = cancellationToken;
            this._updatingItemToComputersMap = updatingItemToComputersMap;
        }

        public void InitializeImport()
        {
            this.ThrowIfDisposed();

            // The session is kept only so ImportInternal can tell whether cleanup on failure is
            // possible.
            this._session = this._bulkDataManager.InitializeZeroSessionIncrementalUpdate(this._utcUpdateDateTime);

            // Clears hidden objects left over from earlier runs before writing starts.
            this._bulkDataManager.DeleteHiddenObjects();
        }

        public void Import(IEnumerable<IConfRepObjectValue2> confRepObjectValueCollection)
        {
            this.ThrowIfDisposed();
            this.ImportInternal(confRepObjectValueCollection);
        }

        public void EndImport()
        {
            this.ThrowIfDisposed();
            // The hidden-state switch and the deletion come before the session time is updated and
            // the bulk operation ends.
            this.SwitchUpdatedObjectsStateInternal();
            this._bulkDataManager.UpdateSessionDateTime(this._utcUpdateDateTime);
            this._bulkDataManager.EndBulk();
        }

        public void Flush()
        {
            this.ThrowIfDisposed();
            this._bulkDataManager.Flush();
        }

        public void Dispose()
        {
            if (!this._disposed)
            {
                // Only the first call disposes the manager; later calls do nothing, and the other
                // public methods then throw ObjectDisposedException.
                this._bulkDataManager.Dispose();
                this._disposed = true;
            }
        }

        private void ImportInternal(IEnumerable<IConfRepObjectValue2> values)
        {
            try
            {
                foreach (IConfRepObjectValue2 value in values)
                {
                    this.ThrowIfCancellationRequested();
                    this._bulkDataManager.Write(value);
                }
            }
            catch (Exception e)
            {
                if (this._session != null)
                {
                    this._trace.TraceError(string.Format("For further reference on the error: [{0}]", e));
                    this._bulkDataManager.DeleteHiddenObjects();
                }

                throw;
            }
        }

        private void SwitchUpdatedObjectsStateInternal()
        {
            // With an empty map nothing is switched, but hidden objects are still deleted.
            foreach (KeyValuePair<string, IEnumerable<string>> item in this._updatingItemToComputersMap)
            {
                foreach (string computerName in item.Value)
                {
                    this._bulkDataManager.SwitchObjectsHiddenState(item.Key, computerName);
                }
            }

            this._bulkDataManager.DeleteHiddenObjects();
        }

        private void ThrowIfDisposed()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        private void ThrowIfCancellationRequested()
        {
            this._cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
