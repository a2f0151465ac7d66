/*
 * Turns changed lines of a fixed set of resource-backed config files into usage statistics
 * records. A ResourceFilesChangesTracker built from the resource assembly, the namespace and both
 * paths reports line changes per file name. AddRecords turns each change into a ResourceFileChange
 * record tagged with its file name. For some files the changed line is first split on commas, and
 * EncodeCrcs replaces chosen fields with CRC values; lines from the other files are recorded as
 * they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Ellavan.Vma.Common.UsageStatistics;
using ResourceFilesChangesTracker = Ellavan.Common.UsageStatistics.ResourceFilesChangesTracker;

namespace Ellavan.Vma.Common
{
    public class VmaListsUsageStatistics
    {
        public IEnumerable<UsageStatisticsRecord> CheckResourceFilesChange(string dataPath)
        {
            // Uses the assembly of this instance's runtime type, and the directory of the
            // executing assembly as the config path.
            return CheckResourceFilesChange(GetType().Assembly, "Ellavan.Vma.Host.configfile", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), dataPath);
        }

        public IEnumerable<UsageStatisticsRecord> CheckResourceFilesChange(Assembly resourceHolder, string resourcesNamespace,
            string configPath, string dataPath)
        {
            var records = new List<UsageStatisticsRecord>();
            var changesTracker = new ResourceFilesChangesTracker(resourceHolder, resourcesNamespace, configPath, dataPath);

            AddRecords(records, changesTracker, "vmlists.xml",
                i =>
                {
                    // Example: "a,b" gives two fields. EncodeCrcs replaces fields 0 and 1, and
                    // indexes 2, 4 and 6 are out of range, so they are skipped.
                    var parts = i.Split(',');
                    EncodeCrcs(parts, 0);
                    // Field 1 is kept as text when it contains propertyFilters.
                    EncodeCrcs(parts, 1, j => !Regex.IsMatch(j, "(propertyFilters)"));
                    EncodeCrcs(parts, 2);
                    EncodeCrcs(parts, 4);
                    EncodeCrcs(parts, 6);

                    // TrimStart drops only leading commas, which appear when the first fields are
                    // empty.
                    return string.Join(",", parts)
                        .TrimStart(',');
                });

            // A null encoder means lines from these files are recorded unchanged.
            AddRecords(records, changesTracker, "VMware.exsi.templates.xml", null);
            AddRecords(records, changesTracker, "vmp.VMware.exsi.settings.xml", null);
            AddRecords(records, changesTracker, "constantNames.xml", null);
            AddRecords(records, changesTracker, "virtuallistsserver.org.xml", null);
            AddRecords(records, changesTracker, "virtuallistsserver.rest.json", null);

            AddRecords(records, changesTracker, "VMwareDataCollector.exe.config", EncodeCSVFileSeparators);
            AddRecords(records, changesTracker, "vroSdkTypes.xml", EncodeCSVFileSeparators);
            AddRecords(records, changesTracker, "vmp.hostAgent.d.xml", null);

            return records;
        }

        private void AddRecords(ICollection<UsageStatisticsRecord> records, ResourceFilesChangesTracker tracker,
            string configFileName, Func<string, string> encodingFunction)
        {
            foreach (var change in tracker.GetChanges(configFileName))
            {
                // An encoded change keeps its Change kind; only Line is rewritten.
                var record = encodingFunction == null
                    ? change
                    : new ResourceFilesChangesTracker.LineChange(change.Change, encodingFunction(change.Line));
                var statisticsRecord = CreateUsageStatisticsRecord(record);
                // ConfigName lets records from different files be told apart in the single
                // returned list, whose order follows the AddRecords calls.
                statisticsRecord.AdditionalColumns.Add("ConfigName", configFileName);
                records.Add(statisticsRecord);
            }
        }

        private UsageStatisticsRecord CreateUsageStatisticsRecord(ResourceFilesChangesTracker.LineChange change)
        {
            return new UsageStatisticsRecord("ResourceFileChange")
            {
                AdditionalColumns =
                    {
                        {"Action", change.Change.ToString()},
                        {"Replaced", change.Line}
                    }
            };
        }

        private string EncodeCSVFileSeparators(string content)
        {
            var parts = content.Split(',');
            EncodeCrcs(parts, 0);
            EncodeCrcs(parts, 1);
            EncodeCrcs(parts, 3);

            return string.Join(",", parts)
                .TrimStart(',');
        }

        private void EncodeCrcs(string[] parts, int crcIndex, Func<string, bool> encodingPredicate = null)
        {
            // Indexes past the end are ignored. A field is also kept as text if it holds Is
            // followed by word characters anywhere, or if it ends with ] and optional whitespace.
            if (parts.Length > crcIndex
                && !Regex.IsMatch(parts[crcIndex], "Is\\w+\\b|]\\s*$"))
            {
                if (encodingPredicate == null || encodingPredicate(parts[crcIndex]))
                {
                    // The field becomes the string form of CalculateCRC, called with 0 as its
                    // second argument.
                    parts[crcIndex] = ResourceFilesChangesTracker.CalculateCRC(parts[crcIndex], 0)
                        .ToString();
                }
            }
        }
    }
}
