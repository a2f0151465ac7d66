/*
 * Writes configuration-repository object values through a bulk data manager in a reupload session,
 * and records each distinct item and computer pair it has written in a case-insensitive map. Once
 * the map holds the configured number of pairs and a new pair arrives, it flushes, switches the
 * hidden state of every recorded pair, deletes hidden objects and empties the map. EndImport
 * performs the same switch for whatever pairs remain, then ends the bulk operation.
 * InitializeImport has to run first, because it opens the session that the error path in
 * ImportInternal checks before cleaning up.
 */
namespace SCMLib.StaticReports.DataBase.ConfRep.Importer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SCMLib.StateInTime.Library.EllavanLogging;
    using SCMLib.StateInTime.StateInTimeUpload;

    public class ConfRepObjectValueImporterIncrementalReuploader : IConfRepObjectValueImporter
    {
        /// <summary>
        /// Number of recorded pairs that triggers a switch; with zero or less, every new pair
        /// triggers one, including the first, when the map is still empty.
        /// </summary>
        private readonly int _serversCountToSwitch;

        private bool _disposed;

        private IConfRepSession _session;

        private readonly ITraceLogger _trace;

        private readonly IBulkDataManager _bulkDataManager;

        private readonly Ellavan.WSA.Common.ICancellationToken _cancellationToken;

        /// <summary>
        /// Item name mapped to the computer names written for it since the last switch; keys and
        /// the name lookups both ignore case, so "PC1" and "pc1" count as one pair.
        /// </summary>
        private readonly IDictionary<string, IList<string>> _changedObjects;

        public ConfRepObjectValueImporterIncrementalReuploader(
            int serversCountToSwitch,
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

            if (cancellationToken == null)
            {
                throw new ArgumentNullException(nameof(cancellationToken));
            }

            this._trace = trace;
            this._bulkDataManager = bulkDataManager;
            this._cancellationToken = cancellationToken;
            this._serversCountToSwitch = serversCountToSwitch;
            this._changedObjects = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);
        }

        public void InitializeImport()
        {
            this.ThrowIfDisposed();
            this.ThrowIfCancellationRequested();

            // The session is kept only so ImportInternal can tell whether cleanup on failure is
            // possible.
            this._session = this._bulkDataManager.InitializeZeroSessionIncrementalReupload();

            // Clears hidden objects left over from earlier runs before any value is written.
            this._bulkDataManager.DeleteHiddenObjects();
        }

        public void Import(IEnumerable<IConfRepObjectValue2> confRepObjectValueCollection)
        {
            this.ThrowIfDisposed();
            this.ThrowIfCancellationRequested();
            this.ImportInternal(confRepObjectValueCollection);
        }

        public void Flush()
        {
            this.ThrowIfDisposed();
            this.ThrowIfCancellationRequested();

            this._bulkDataManager.Flush();
        }

        public void EndImport()
        {
            this.ThrowIfDisposed();
            // Switches the pairs gathered since the last threshold switch, so a final partial
            // batch is not lost.
            this.SwitchChangedObjectsStateInternal();

            this._bulkDataManager.EndBulk();
        }

        public void Dispose()
        {
            if (!this._disposed)
            {
                // Only the first call disposes the manager; afterwards every public method except
                // Dispose throws ObjectDisposedException.
                this._bulkDataManager.Dispose();
                this._disposed = true;
            }
        }

        private void ImportInternal(IEnumerable<IConfRepObjectValue2> values)
        {
            try
            {
                IConfRepObjectValue2 value = null;
                foreach (IConfRepObjectValue2 v in values)
                {
                    value = v;
                    this.ThrowIfCancellationRequested();
                    this.AddChangedObjectIntoActiveSessionInternal(value);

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

        private void AddChangedObjectIntoActiveSessionInternal(IConfRepObjectValue2 value)
        {
            // A pair is recorded only once per batch, and the threshold is checked only for new
            // pairs, so repeated values for one pair never trigger a switch.
            if (!this.AlreadyExistsInActiveSession(value.ConfRepObject.Item.Name, value.ConfRepObject.ComputerName))
            {
                // The check runs before the new pair is added and before its value is written. For
                // example, with a threshold of 2 and pairs (A,pc1), (A,pc2), (B,pc1), the third
                // pair finds 2 recorded, so A's pairs are switched and cleared first, and (B,pc1)
                // starts the next batch.
                this.FlushIfNeededByCountOfActiveItems();
                this.AddIntoActiveSessionInternal(value.ConfRepObject.Item.Name, value.ConfRepObject.ComputerName);
            }
        }

        private void FlushIfNeededByCountOfActiveItems()
        {
            if (this.CountOfChangedObjectsInSession() >= this._serversCountToSwitch)
            {
                this.Flush();
                this.SwitchChangedObjectsStateInternal();
            }
        }

        private void SwitchChangedObjectsStateInternal()
        {
            // The iterator reads the dictionary lazily, so the map is cleared only after this
            // loop; changing a Dictionary during enumeration throws.
            foreach (KeyValuePair<string, string> objectInfo in GetFlattenChangedObjects())
            {
                this._bulkDataManager.SwitchObjectsHiddenState(objectInfo.Key, objectInfo.Value);
            }

            this._bulkDataManager.DeleteHiddenObjects();

            this.ClearChangedObjects();
        }

        private bool AlreadyExistsInActiveSession(string confRepItemName, string confRepComputerName)
        {
            return this._changedObjects.ContainsKey(confRepItemName) && this._changedObjects[confRepItemName].Contains(confRepComputerName, StringComparer.OrdinalIgnoreCase);
        }

        private void AddIntoActiveSessionInternal(string confRepItemName, string confRepComputerName)
        {
            if (!this._changedObjects.ContainsKey(confRepItemName))
            {
                this._changedObjects.Add(confRepItemName, new List<string>());
            }

            this._changedObjects[confRepItemName].Add(confRepComputerName);
        }

        private int CountOfChangedObjectsInSession()
        {
            // Counts computer names across all items, and does so again for each new pair.
            return this._changedObjects.SelectMany(i => i.Value).Count();
        }

        private IEnumerable<KeyValuePair<string, string>> GetFlattenChangedObjects()
        {
            foreach (KeyValuePair<string, IList<string>> item in this._changedObjects)
            {
                foreach (string itemComputer in item.Value)
                {
                    yield return new KeyValuePair<string, string>(item.Key, itemComputer);
                }
            }
        }

        private void ClearChangedObjects()
        {
            this._changedObjects.Clear();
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
