/*
 * Sends per-session usage statistics to the Ellavan server as an IACNode request tree, and keeps
 * statistics between sessions in an XML file. Send turns each UsageStatisticsRecord into a Record
 * node whose children carry Name/Value attributes, then passes the tree to the UsageStatistics
 * service. It reports progress and failures only through the static events. PostponeRecords merges
 * fresh data from an IStoredUsageStatisticsConverter with the file, appending MEDIAN and MEAN
 * samples, and then overwrites the file. GetPostponedRecords later reads the file, reduces each
 * sample list to one average and converts the result back into records for Send. File errors go to
 * OnExceptionEvent instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using Ellavan.AuditCore;

namespace Ellavan.Vma.Common.UsageStatistics
{
    /// <summary>
    /// Методы для отправки использованных за сессию данных на сервер Ellavan.
    /// </summary>
    public static class UsageStatisticsSender
    {
        /// <summary>
        /// Every path built by GetFileFullName ends in this name, so assigning it at runtime
        /// changes where records are read, written and deleted.
        /// </summary>
        public static string RECORDS_FILE_NAME = "UsageStatisticsRecords.xml";

        /// <summary>
        /// Событие наступает до отправки статистики на сервер Ellavan.
        /// </summary>
        public static event BeforeUpload BeforeUploadEvent;

        /// <summary>
        /// Событие наступает после получения ответа от сервера Ellavan.
        /// </summary>
        public static event AfterUpload AfterUploadEvent;

        /// <summary>
        /// Событие наступает в случае исключения на этапе отправки параметров на сервер Ellavan.
        /// </summary>
        public static event OnSendException OnSendExceptionEvent;
        /// <summary>
        /// Событие наступает в случае исключения на этапе работы с хранимыми данными.
        /// </summary>
        public static event OnException OnExceptionEvent;

        /// <summary>
        /// Send compares record.Name with these names. Only a record named
        /// TableNameDataCollectorCounters gets the Counters and SystemInfo child nodes.
        /// </summary>
        public const string TableNameDataCollectorCounters = "DataCollectorCounters";
        public const string TableNameDataCollectionTime = "DataCollectionTime";
        public const string TableNameVmaDataOmitStatistics = "VmaDataOmitStatistics"; // Statistics about various VMA's omits

        /// <summary>
        /// Send enters the monitor on s_lockObject only while s_isLocked is true, and its finally
        /// exits under the same test. The flag must keep one value for the length of a call, or
        /// enter and exit no longer pair up.
        /// </summary>
        static object s_lockObject = new object();
        static bool s_isLocked = false;

        /// <summary>
        /// Отправляет записи использованных за сессию данных на сервер Ellavan.
        /// </summary>
        /// <param name="records">Отправляемые записи.</param>
        /// <param name="auditSystemId">Аудируемая система, к которой относится отправка. Рекомендуется передавать, если нет MonitoringPlanId.</param>
        /// <param name="monitoringPlanId">План аудита, к которому относится отправка. Рекомендуется передавать для всех действий в рамках многосерверной коллекции.</param>
        public static void Send(IEnumerable<UsageStatisticsRecord> records, string auditSystemId = null, string monitoringPlanId = null)
        {
            // Count() enumerates the sequence here and the foreach enumerates it again. A null
            // sequence throws before the try, so it never reaches OnSendExceptionEvent.
            if (records.Count() == 0) return;
            // Declared outside the try so the catch can pass it to the handler. It is still null
            // if the failure happens before the root node is created.
            IACNode requestNode = null;
            try
            {
                if (s_isLocked)
                {
                    Monitor.Enter(s_lockObject);
                }

                requestNode = ACNodeFactory.CreateNode("UsageStatistics");
                foreach (var record in records)
                {
                    var recordNode = CreateNode(record.Name);
                    // One key set per record, shared by all its child groups, so the first writer
                    // of a key wins: plan id, audit system id, additional columns, counters, then
                    // system info. For example, an AdditionalColumns entry "AuditSystemId" is
                    // dropped when auditSystemId is passed, and a counter named like an additional
                    // column is skipped even though it would sit in another node.
                    HashSet<string> emittedKeys = new HashSet<string>();
                    requestNode.AddChild(recordNode);

                    // Обязательные столбцы записи. Рекомендуется передавать.
                    if (monitoringPlanId != null)
                    {
                        recordNode.AddChild(CreateNode("MonitoringPlanId", monitoringPlanId));
                        emittedKeys.Add("MonitoringPlanId");
                    }

                    if (auditSystemId != null)
                    {
                        recordNode.AddChild(CreateNode("AuditSystemId", auditSystemId));
                        emittedKeys.Add("AuditSystemId");
                    }

                    // Дополнительные столбцы записи.
                    foreach (KeyValuePair<string, string> pair in record.AdditionalColumns)
                    {
                        if (!emittedKeys.Contains(pair.Key))
                        {
                            recordNode.AddChild(CreateNode(pair.Key, pair.Value));
                            emittedKeys.Add(pair.Key);
                        }
                    }

                    // Специфичные для таблицы доп. столбцы.
                    if (record.Name == UsageStatisticsSender.TableNameDataCollectorCounters)
                    {
                        // The Counters node is added even when record.Counters is empty, unlike
                        // SystemInfo, which needs at least one entry.
                        IACNode countersNode = CreateNode("Counters");
                        recordNode.AddChild(countersNode);

                        // Код формирования Counters
                        foreach (var counter in record.Counters)
                        {
                            if (!emittedKeys.Contains(counter.Key))
                            {
                                countersNode.AddChild(CreateNode(counter.Key, counter.Value));
                                emittedKeys.Add(counter.Key);
                            }
                        }
                    }

                    // Необязательные доп. столбцы.
                    if (record.Name == UsageStatisticsSender.TableNameDataCollectorCounters && record.SystemInfos.Count > 0)
                    {
                        // Код формирования SystemInfos
                        IACNode systemInfosNode = CreateNode("SystemInfo");
                        recordNode.AddChild(systemInfosNode);
                        foreach (var systemInfo in record.SystemInfos)
                        {
                            if (!emittedKeys.Contains(systemInfo.Key))
                            {
                                systemInfosNode.AddChild(CreateNode(systemInfo.Key, systemInfo.Value));
                                emittedKeys.Add(systemInfo.Key);
                            }
                        }
                    }
                }

                // Событие отправки
                if (BeforeUploadEvent != null)
                {
                    // The handler sees the finished tree before the service is opened. An
                    // exception it throws lands in the catch below, and nothing is sent.
                    BeforeUploadEvent(requestNode);
                }

                // Отправка
                using (IRequestProcessor requestProcessor = CServiceClient.OpenACService("UsageStatistics"))
                {
                    // The response is only handed to AfterUploadEvent; nothing else here inspects
                    // it. The request processor is disposed when the using block exits.
                    IACNode responseNode = requestProcessor.ProcessRequest(requestNode);

                    // Событие ответа
                    if (AfterUploadEvent != null)
                    {
                        AfterUploadEvent(responseNode);
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                // Every exception is swallowed here, so without a subscriber a failed send leaves
                // no trace. The handler may receive null or a partly built tree.
                if (OnSendExceptionEvent != null) OnSendExceptionEvent(requestNode, exception);
            }
            finally
            {
                if (s_isLocked) { Monitor.Exit(s_lockObject); }
            }
        }

        /// <summary>
        /// Every node made here has the element name "Record" and carries its real name in the Name
        /// attribute. Only the root made in Send is named differently.
        /// </summary>
        private static IACNode CreateNode(string name)
        {
            IACNode node = ACNodeFactory.CreateNode(null, "Record");
            node.SetAttribute("Name", name);
            return node;
        }

        /// <summary>
        /// Chooses the SetAttribute overload by the runtime type of value. A null value fails every
        /// is test and throws ArgumentException, which inside Send aborts the whole upload and goes
        /// to OnSendExceptionEvent.
        /// </summary>
        private static IACNode CreateNode(string name, object value)
        {
            IACNode node = CreateNode(name);
            if (value is string) { node.SetAttribute("Value", (string)value); }
            else if (value is int) { node.SetAttribute("Value", (int)value); }
            else if (value is int[]) { node.SetAttribute("Value", (int[])value); }
            else { throw new ArgumentException(String.Format("Unexpected value's type {0}! Must be int, int[], string!", value?.GetType())); }
            return node;
        }

        /// <summary>
        /// Loads the file named by recordsFileLocator and, when delete is true, removes it after a
        /// successful read. It collapses each MEDIAN or MEAN row to one number and passes the
        /// records to converter.Convert. A missing or unreadable file yields whatever the converter
        /// makes of an empty sequence.
        /// </summary>
        public static IEnumerable<UsageStatisticsRecord> GetPostponedRecords(IStoredUsageStatisticsConverter converter, (string, string) recordsFileLocator, bool delete = false)
        {
            IEnumerable<StoredRecord> storedRecords = LoadPostponedData(GetFileFullName(recordsFileLocator), delete);
            foreach (var storedRecord in storedRecords)
            {
                foreach (var row in storedRecord.Value)
                {
                    // Comparison is case-sensitive; rows of any other kind keep their stored value
                    // unchanged.
                    if (row.Kind == "MEDIAN" || row.Kind == "MEAN")
                    {
                        try
                        {
                            string[] numbers = row.Value.Split(',');
                            if (numbers.Length != 0)
                            {
                                // Both MEDIAN and MEAN rows get the truncated arithmetic mean. For
                                // example, "3,4,6" sums to 13, and 13 / 3 gives "4". The sum is a
                                // long, so many int samples do not overflow it. An empty string, a
                                // null value or a piece that is not an int throws and becomes
                                // "N/A".
                                long sum = numbers.Aggregate(0L, (total, s) => total + int.Parse(s));
                                row.Value = $"{sum / numbers.Length}"; // Точность потеряется, здесь нас всё устраивает
                            }
                        }
                        catch
                        {
                            row.Value = "N/A";
                        }
                    }
                }
            }
            // The rows were changed in place above, so the converter receives already averaged
            // values.
            return converter.Convert(storedRecords);
        }

        /// <summary>
        /// Reads the existing file without deleting it and merges it into the current session's
        /// statistics. It then rewrites the file with the merged result, so samples accumulate
        /// across sessions until GetPostponedRecords averages them.
        /// </summary>
        public static void PostponeRecords(IStoredUsageStatisticsConverter converter, (string, string) recordsFileLocator)
        {
            string filename = GetFileFullName(recordsFileLocator);
            IEnumerable<StoredRecord> storedRecords = LoadPostponedData(filename, false);
            // Called outside the try, so an exception from the converter reaches the caller
            // instead of OnExceptionEvent.
            IEnumerable<StoredRecord> collectedData = converter.GetStatistics4Store();

            try
            {
                foreach (var collectedDataItem in collectedData)
                {
                    // Records and cells are matched by Name, taking the first match. A null Name
                    // makes Equals throw, which the catch reports.
                    StoredRecord storedRecord = storedRecords.Where(record => record.Name.Equals(collectedDataItem.Name)).FirstOrDefault();
                    if (storedRecord != null)
                    {
                        foreach (var collectedRow in collectedDataItem.Value)
                        {
                            StoredRecord.Data collectedCell = storedRecord.Value.Where(cell => cell.Name.Equals(collectedRow.Name)).FirstOrDefault();
                            if (collectedCell != null)
                            {
                                // The kind is taken from the stored cell. For example, stored
                                // "5,7" and new "6" become "6,5,7". For other kinds the stored
                                // value is discarded and the new one is kept.
                                if (collectedCell.Kind == "MEDIAN" || collectedCell.Kind == "MEAN")                     
                                {
                                    collectedRow.Value = collectedRow.Value + "," + collectedCell.Value;
                                }
                            }
                        }
                    }
                }

                // Only collectedData is written, so stored records whose name is absent from it
                // are dropped. File.Create replaces any existing file.
                using (var f = File.Create(filename))
                {
                    // XmlSerializer gives List<StoredRecord> and StoredRecord[] the same root
                    // element, ArrayOfStoredRecord, which is why LoadPostponedData can read this
                    // file back as an array. collectedData must really be a List<StoredRecord>,
                    // otherwise Serialize throws and the error is reported.
                    XmlSerializer dataSerializer = new XmlSerializer(typeof(List<StoredRecord>));
                    dataSerializer.Serialize(f, collectedData);
                }
            }
            catch (Exception exception)
            {
                if (OnExceptionEvent != null) OnExceptionEvent(exception);
            }
        }

        /// <summary>
        /// A missing file is not an error. A failed delete is reported through OnExceptionEvent.
        /// </summary>
        public static void DeletePostponedRecords((string, string) recordsFileLocator)
        {
            string filename = GetFileFullName(recordsFileLocator);
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch (Exception exception)
                {
                    if (OnExceptionEvent != null) OnExceptionEvent(exception);
                }
            }
        }

        /// <summary>
        /// Returns an empty sequence when the file is missing or cannot be deserialized, reporting
        /// the latter through OnExceptionEvent.
        /// </summary>
        private static IEnumerable<StoredRecord> LoadPostponedData(string filename, bool deleteStoredData)
        {
            IEnumerable<StoredRecord> result = Enumerable.Empty<StoredRecord>();
            if (File.Exists(filename))
            {
                try
                {
                    using (FileStream fs = File.OpenRead(filename))
                    {
                        XmlSerializer dataSerializer = new XmlSerializer(typeof(StoredRecord[]));
                        StoredRecord[] storedRecords = dataSerializer.Deserialize(fs) as StoredRecord[];
                        result = storedRecords;
                    }
                    // The delete runs only after a successful read, and after the using block has
                    // closed the stream. A failed delete is ignored silently, so the same data can
                    // be read again later.
                    if (deleteStoredData)
                    {
                        try { File.Delete(filename); } catch { }
                    }
                }
                catch (Exception exception)
                {
                    if (OnExceptionEvent != null) OnExceptionEvent(exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Универсальный метод формирования имени файла для хранения статистики.
        /// </summary>
        /// <param name="locator">Файл будет размещён в папке "locator.Item1". В случае наличия "locator.Item2" будет использоваться в качестве префикса имени файла.</param>
        private static string GetFileFullName((string, string) locator)
        {
            // For example, ("stats", "plan7") gives stats/plan7.UsageStatisticsRecords.xml with
            // the platform's separator, and ("stats", null) gives
            // stats/UsageStatisticsRecords.xml. A null folder makes Path.Combine throw.
            if (string.IsNullOrEmpty(locator.Item2))
            {
                return Path.Combine(locator.Item1, RECORDS_FILE_NAME);
            }
            else
            {
                return Path.Combine(locator.Item1, $"{locator.Item2}.{RECORDS_FILE_NAME}");
            }
        }

        /// <summary>
        /// GetStatistics4Store supplies the current session's data for PostponeRecords. Convert
        /// turns loaded records, with MEDIAN and MEAN values already averaged, into records for
        /// Send.
        /// </summary>
        public interface IStoredUsageStatisticsConverter
        {
            IEnumerable<UsageStatisticsRecord> Convert(IEnumerable<StoredRecord> storedStatistics);
            IEnumerable<StoredRecord> GetStatistics4Store();
        }

        /// <summary>
        /// The events built on these delegates are raised synchronously on the thread calling Send,
        /// PostponeRecords, GetPostponedRecords or DeletePostponedRecords.
        /// </summary>
        public delegate void BeforeUpload(IACNode requestNode);
        public delegate void AfterUpload(IACNode repsonseNode);
        public delegate void OnSendException(IACNode requestNode, Exception exception);
        public delegate void OnException(Exception exception);

        // Совместимо с сериализацией старой версии
        public class StoredRecord
        {
            /// <summary>
            /// XmlSerializer writes the public Name and Value properties, so their names are the
            /// XML element names in the file. Renaming them stops existing files from loading.
            /// </summary>
            private string name;
            private List<Data> data;

            public string Name
            {
                get => name;
                set => name = value;
            }

            public List<Data> Value
            {
                get => data; 
                set => data = value;
            }

            /// <summary>
            /// While postponed, Value holds comma-separated int samples when Kind is MEDIAN or
            /// MEAN. GetPostponedRecords reduces it to a single number or "N/A".
            /// </summary>
            public class Data
            {
                private string key;
                private string value;
                private string kind;

                public string Name 
                {
                    get => key;
                    set => key = value;
                }
                public string Value
                {
                    get => value;
                    set => this.value = value;
                }
                public string Kind 
                { 
                    get => kind; 
                    set => kind = value; 
                }
            }
        }
    }
}
