/*
 * Gathers usage statistics for one managed object and item while snapshots, events and comparisons
 * are collected. The statistics are held in named UsageStatisticsRecord objects; the event-log
 * record exists only when sendingSit is false. Callers call each Started method before its
 * Finished method, because the start time is kept in a field until Finished passes it to
 * SetTimeDetail. Per-item callbacks build up counts, and FinishedSnapshotCollecting copies them
 * into the items record. GetStatistics4Store flattens the records into name, value and kind
 * entries, and Convert merges entries like these back into the records of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Ellavan.Vma.Common.UsageStatistics.UsageStatisticsSender;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.UsageStatistics;

namespace Ellavan.Vma.Common
{
    public class CrvmUsageStatistics : ICrvmActivitiesRecorder, IStoredUsageStatisticsConverter
    {
        /// <summary>
        /// Counter keys in ItemsStatistics; OnSnapshotItemProperty adds each ESX server's core and
        /// socket counts to them.
        /// </summary>
        public static string ESX_PROCESSOR_CORES = "ESX1001";
        public static string ESX_PROCESSOR_SOCKETS = "ESX1002";

        #region Creating

        /// <summary>
        /// Keyed by RecordString names, which also become StoredRecord.Name in GetStatistics4Store
        /// and are matched in Convert.
        /// </summary>
        private readonly Dictionary<string, UsageStatisticsRecord> _statisticRecords;

        /// <summary>
        /// Writes the collector GUID, the managed object id (i) and the item id (id) into a
        /// record's additional columns; three of the four record callbacks call it.
        /// </summary>
        private readonly Action<string, string, UsageStatisticsRecord> _addingManagedObjectDetails;

        /// <summary>
        /// Set by StartedSnapshotCollecting; if that was never called it stays DateTime.MinValue
        /// when FinishedSnapshotCollecting reads it.
        /// </summary>
        private DateTime _snapshotTimer;
        /// <summary>
        /// Counts snapshot items per item type, filled by OnSnapshotItem and read by
        /// FinishedSnapshotCollecting.
        /// </summary>
        private readonly Dictionary<string, int> _itemCounter;
        private DateTime _eventTimer;
        private readonly Dictionary<string, int> _propertyCounter;
        private readonly Dictionary<string, int> _eventCounter;

        /// <summary>
        /// sendingSit decides three things: Snapshot or SnapshotComparison as the kind of data,
        /// whether the event-log record is created, and SitEnabled or SitDisabled as the
        /// availability reason.
        /// </summary>
        public CrvmUsageStatistics(string managedObjectId, string itemId, bool sendingSit)
        {
            this._addingManagedObjectDetails = (i, id, record) =>
            {
                // CollectorGuid is read each time the delegate runs, not once at construction.
                record.AdditionalColumns[AdditionalColumnString.ComponentManagedObjectId] = CollectorConfigStorePaths.CollectorGuid;

                record.AdditionalColumns[AdditionalColumnString.ManagedObjectId] = i;
                record.AdditionalColumns[AdditionalColumnString.ItemId] = id;
            };

            this._itemCounter = new Dictionary<string, int>();
            this._propertyCounter = new Dictionary<string, int>();
            this._eventCounter = new Dictionary<string, int>();

            this._statisticRecords = new Dictionary<string, UsageStatisticsRecord>();

            this._statisticRecords[RecordString.SnapshotsCollectionProcess] =
                new UsageStatisticsRecord(
                    RecordString.OperationDetailsRecordKind,
                    record =>
                    {
                        record.AdditionalColumns[AdditionalColumnString.KindOfGettingData] =
                            sendingSit ? ColumnValueString.Snapshot : ColumnValueString.SnapshotComparison;

                        this._addingManagedObjectDetails(managedObjectId, itemId, record);
                    });

            // Without this record, EventLogCollectionStatistics and FinishedEventCollecting throw
            // KeyNotFoundException.
            if (!sendingSit)
            {
                this._statisticRecords[RecordString.EventLogCollectionProcess] =
                    new UsageStatisticsRecord(
                        RecordString.OperationDetailsRecordKind,
                        record =>
                        {
                            record.AdditionalColumns[AdditionalColumnString.KindOfGettingData] = ColumnValueString.EventLog;
                            this._addingManagedObjectDetails(managedObjectId, itemId, record);

                        });
            }

            // Sets its identity columns itself instead of using the shared delegate, so it gets
            // ComponentType rather than the collector GUID.
            this._statisticRecords[RecordString.ItemsInfoRecord] = new UsageStatisticsRecord(
                RecordString.ItemsInfoRecordKind,
                record =>
                {
                    record.AdditionalColumns[AdditionalColumnString.ComponentType] = ColumnValueString.VIManagedObjectId;
                    record.AdditionalColumns[AdditionalColumnString.ManagedObjectId] = managedObjectId;
                    record.AdditionalColumns[AdditionalColumnString.ItemId] = itemId;
                    record.SystemInfos[SystemInfoNames.TargetAvailabilityReason] =
                        sendingSit ? ColumnValueString.SitEnabled : ColumnValueString.SitDisabled;
                });

            // Stored under SoftwareEnvironment but exposed as SnapshotStatistics, which holds the
            // item, event and change totals.
            this._statisticRecords[RecordString.SoftwareEnvironment] = new UsageStatisticsRecord(
                RecordString.SoftwareEnvironment,
                record =>
                {
                    this._addingManagedObjectDetails(managedObjectId, itemId, record);
                });
        }


        #endregion

        #region Start/Stop messages


        public void StartedSnapshotCollecting()
        {
            _snapshotTimer = DateTime.UtcNow;
        }

        /// <summary>
        /// Only the listed item types are copied. For example, three OnSnapshotItem(EsxServer)
        /// calls give the counter EsxServer plus InItemKindSuffix the value 3, and any type not
        /// listed is dropped.
        /// </summary>
        public void FinishedSnapshotCollecting(int numberOfItems, int numberOfStoredItems)
        {
            this.SnapshotCollectionStatistics.SetTimeDetail(_snapshotTimer);
            this.SnapshotStatistics.Counters[CounterNames.NumerOfItems] = numberOfStoredItems;

            foreach (var pair in this._itemCounter)
            {
                string itemType = pair.Key;

                switch (itemType)
                {
                    case ItemTypes.SnapshotAgent:
                    case ItemTypes.InfrastructureAgent:
                    case ItemTypes.StorageAgent:
                    case ItemTypes.VMAgent:
                    case ItemTypes.TargetServer:
                    case ItemTypes.EsxServer:
                        this.ItemsStatistics.Counters[pair.Key + CounterNames.InItemKindSuffix] = pair.Value;
                        break;
                    // This item type's count goes to a fixed counter name instead of a suffixed
                    // one.
                    case ItemTypes.EsxProcessorCores:
                        this.ItemsStatistics.Counters[CounterNames.EsxProcessorsCores] = pair.Value;
                        break;
                }
            }
        }

        public void StartedEventCollecting()
        {
            _eventTimer = DateTime.UtcNow;
        }

        /// <summary>
        /// Needs the event-log record, so it is valid only for an instance built with sendingSit
        /// false.
        /// </summary>
        public void FinishedEventCollecting(int numberOfEvents, int numberOfStoredEvents)
        {
            this.EventLogCollectionStatistics.SetTimeDetail(_eventTimer);

            this.SnapshotStatistics.Counters[CounterNames.NumberOfReportedEvents] = numberOfEvents;
            this.SnapshotStatistics.Counters[CounterNames.NumberOfStoredEvents] = numberOfStoredEvents;
        }

        #endregion

        #region Getting Item Data

        /// <summary>
        /// Only three property names are mapped. A null or empty value returns early, so it never
        /// overwrites an earlier value, but a later non-empty value does.
        /// </summary>
        public void OnTargetProperty(string propertName, string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue))
                return;

            string infoName = null;

            switch (propertName)
            {
                case "targetServerName":
                    infoName = SystemInfoNames.TargetServerName;
                    break;
                case "vCenterName":
                    infoName = SystemInfoNames.TargetVCenterName;
                    break;
                case "serverVersion":
                    infoName = SystemInfoNames.TargetVcenterVersions;
                    break;
            }

            if (infoName != null)
                this.ItemsStatistics.SystemInfos[infoName] = propertyValue;
        }

        public void OnSnapshotItem(string itemType)
        {
            int count;
            // A missing key leaves count at 0, so the first call stores 1.
            _itemCounter.TryGetValue(itemType, out count);
            _itemCounter[itemType] = ++count;
        }

        /// <summary>
        /// Totals are summed across all ESX servers: two hosts reporting numCpuCores 8 and 12 give
        /// ESX1001 = 20. short.Parse throws on text that is not numeric or lies outside -32768 to
        /// 32767.
        /// </summary>
        public void OnSnapshotItemProperty(string itemType, string propertName, string propertyValue)
        {
            if (itemType.Equals(ItemTypes.EsxServer))
            {
                if (propertName.Equals("numCpuCores"))
                {
                    var countProcessors = short.Parse(propertyValue);
                    int previousCountProcessors;
                    ItemsStatistics.Counters.TryGetValue(ESX_PROCESSOR_CORES, out previousCountProcessors);
                    ItemsStatistics.Counters[ESX_PROCESSOR_CORES] = previousCountProcessors + countProcessors;
                }

                // Socket counts are summed under the ESX_PROCESSOR_SOCKETS key in the same way.
                if (propertName.Equals("numCpuPkgs"))
                {
                    var countProcessorsCores = short.Parse(propertyValue);
                    int previousCountProcessorsCores;
                    ItemsStatistics.Counters.TryGetValue(ESX_PROCESSOR_SOCKETS, out previousCountProcessorsCores);
                    ItemsStatistics.Counters[ESX_PROCESSOR_SOCKETS] = previousCountProcessorsCores + countProcessorsCores;
                }
            }
        }

        public void OnEventItem(string eventType)
        {
            int count;
            _eventCounter.TryGetValue(eventType, out count);
            _eventCounter[eventType] = ++count;
        }

        #endregion

        #region Comparing
        /// <summary>
        /// Records nothing; only FinishedComparing writes comparison counters.
        /// </summary>
        public void StartedComparing()
        {
        }

        public void FinishedComparing(int numberOfChanges, int numberOfReportedChanges)
        {
            SnapshotStatistics.Counters[CounterNames.NumberOfChanges] = numberOfChanges;
            SnapshotStatistics.Counters[CounterNames.NumberOfReportedChanges] = numberOfReportedChanges;
        }

        #endregion

        #region Results

        /// <summary>
        /// Each property reads the dictionary indexer, so a missing record throws
        /// KeyNotFoundException.
        /// </summary>
        public UsageStatisticsRecord SnapshotCollectionStatistics
        {
            get { return _statisticRecords[RecordString.SnapshotsCollectionProcess]; }
        }

        public UsageStatisticsRecord EventLogCollectionStatistics
        {
            get { return _statisticRecords[RecordString.EventLogCollectionProcess]; }
        }

        public UsageStatisticsRecord ItemsStatistics
        {
            get { return _statisticRecords[RecordString.ItemsInfoRecord]; }
        }

        public UsageStatisticsRecord SnapshotStatistics
        {
            get { return _statisticRecords[RecordString.SoftwareEnvironment]; }
        }

        public IEnumerable<UsageStatisticsRecord> StatisticRecords
        {
            // Evaluated lazily on each enumeration and leaves out the SoftwareEnvironment record
            // by reference.
            get { return _statisticRecords.Values.Where(i => i != SnapshotStatistics); }
        }
        #endregion

        #region Converting from and to SQL records


        /// <summary>
        /// Merges stored data into this instance's own records; names with no record are skipped.
        /// An empty input returns an empty sequence, while any other input returns
        /// StatisticRecords, even if nothing matched. Count() enumerates the input once before the
        /// loop does.
        /// </summary>
        public IEnumerable<UsageStatisticsRecord> Convert(IEnumerable<StoredRecord> storedRecords)
        {
            if (storedRecords.Count() == 0)
                return Enumerable.Empty<UsageStatisticsRecord>();

            foreach (var storedRecord in storedRecords)
            {
                UsageStatisticsRecord record;
                if (!_statisticRecords.TryGetValue(storedRecord.Name, out record))
                    continue;

                foreach (var data in storedRecord.Value)
                {
                    switch (data.Kind)
                    {
                        // Keeps a column that is already present, so values already in the record
                        // win over stored ones.
                        case "addcol":
                            if (record.AdditionalColumns.ContainsKey(data.Name))
                                break;
                            record.AdditionalColumns[data.Name] = data.Value;
                            break;
                        case "addinfo":
                            // Overwrites unconditionally, so a stored value replaces the current
                            // one.
                            record.AdditionalColumns[data.Name] = data.Value;
                            break;
                        case "counter":
                            // A value that does not parse, such as "abc", is ignored and any
                            // existing counter is kept.
                            try 
                            { 
                                record.Counters[data.Name] = int.Parse(data.Value);
                            } 
                            catch
                            {
                            }
                            break;
                        case "info":
                            // Stored info only fills gaps; existing system infos are kept.
                            if (!record.SystemInfos.ContainsKey(data.Name))
                                record.SystemInfos[data.Name] = data.Value;
                            break;
                    }
                }
            }

            return StatisticRecords;
        }

        /// <summary>
        /// Includes every record, SoftwareEnvironment too; its kind strings match the cases Convert
        /// reads.
        /// </summary>
        public IEnumerable<StoredRecord> GetStatistics4Store()
        {
            var recordList = new List<StoredRecord>();

            foreach (var record in _statisticRecords)
            {
                var storedRecord = new StoredRecord { Name = record.Key };
                storedRecord.Value = new List<StoredRecord.Data>();
                foreach (var data in record.Value.AdditionalColumns)
                {
                    switch (data.Key)
                    {
                        // Identity columns are not stored.
                        case AdditionalColumnString.ManagedObjectId:
                        case AdditionalColumnString.ComponentType:
                        case AdditionalColumnString.ComponentManagedObjectId:
                        case AdditionalColumnString.ItemId:
                            break;
                        default:
                            storedRecord.Value.Add(new StoredRecord.Data { Name = data.Key, Value = data.Value, Kind = "addcol" });

                            // A column whose key equals ColumnValueString.Snapshot is marked
                            // "addinfo", so Convert overwrites it instead of keeping the existing
                            // value.
                            if (ColumnValueString.Snapshot.Equals(data.Key))
                                storedRecord.Value.Last().Kind = "addinfo";
                            break;
                    }
                }

                foreach (var counter in record.Value.Counters)
                {
                    // Written as decimal text, which int.Parse in Convert reads back.
                    storedRecord.Value.Add(new StoredRecord.Data { Name = counter.Key, Value = string.Format("{0}", counter.Value), Kind = "counter" });
                }

                foreach (var systemInfo in record.Value.SystemInfos)
                {
                    // Null values are stored as empty strings.
                    storedRecord.Value.Add(new StoredRecord.Data { Name = systemInfo.Key, Value = systemInfo.Value ?? string.Empty, Kind = "info" });
                }

                recordList.Add(storedRecord);
            }

            return recordList;
        }
        #endregion
    }
}
