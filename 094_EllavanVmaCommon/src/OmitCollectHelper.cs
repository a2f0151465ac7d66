using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaLio;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Helps to decide whether an operation on the server should be omitted in collection process.
    /// </summary>
    public class OmitCollectHelper : OmitHelper<OmitCollectHelper.OmitRecord, (string type, string path)>
    {
        /// <summary>
        /// Check if data-collection should be skipped for specific object/data.<br/>
        /// Carefully checks against matching samples in the list of ignores, and returns <b>true</b> if the data
        /// should not be collected.<br/>
        /// </summary>
        /// <param name="monitoringPlan">MP name to check</param>
        /// <param name="server">Server path to check</param>
        /// <param name="objectType">Object type to check</param>
        /// <param name="objectPath">Object name to check</param>
        /// <returns><b>true</b> if requested data should be skipped, <br/> <b>false</b> otherwise</returns>
        public static bool IsObjectOmitted(string monitoringPlan, string server, string objectType, string objectPath)
        {
            return IsOmitted(CollectRecordChecker, monitoringPlan, server, (objectType, objectPath)); 
        }

        /// <summary>
        /// Check if data-collection should be skipped for specific object/data.<br/>
        /// Carefully checks against matching samples in the list of ignores, and returns <b>true</b> if the data
        /// should not be collected.<br/>
        /// </summary>
        /// <param name="monitoringPlan">MP name to check</param>
        /// <param name="server">Server path to check</param>
        /// <param name="objectType">Object type to check</param>
        /// <param name="objectPath">Object name to check</param>
        /// <returns><b>true</b> if requested data should be skipped, <br/> <b>false</b> otherwise</returns>
        public static bool IsObjectOmitted(string monitoringPlan, string server, string objectType, string objectPath, out int recordIndex, out bool isConfigOmit)
        {
            return IsOmitted(CollectRecordChecker, monitoringPlan, server, (objectType, objectPath), out recordIndex, out isConfigOmit);
        }

        /// <summary>
        /// Only records loaded from the file are looked at. When exactly one of them has type "i"
        /// or "e", a twin record is added with the opposite letter and the same plan, server and
        /// path. Running this twice adds a second twin only if the first run did not already leave
        /// two such records.
        /// </summary>
        public static void CorrectOmitList()
        {
            // if there's only one INCLUDE or EXCLUDE item - add the complemental operation to it
            OmitRecord[] configExcludes = fileOmitRecords.Where(i => i.type == "i" || i.type == "e").ToArray();
            if (configExcludes.Length == 1)
            {
                OmitRecord rec = configExcludes[0];
                OmitRecord includeAll = new OmitRecord
                {
                    monitoringPlan = rec.monitoringPlan,
                    where = rec.where,
                    type = (rec.type == "i") ? "e" : "i",
                    what = rec.what,
                };

                fileOmitRecords.Add(includeAll);
            }
        }

        /// <summary>
        /// Returns the index of the first record where all four patterns match, so record order
        /// decides which index is reported. A pattern that throws stops the scan of this list and
        /// returns -1, so later records in the same list are never tried.
        /// </summary>
        static readonly OmitChecker CollectRecordChecker = (monitoringPlan, server, what, records) =>
        {
            for (int index = 0; index < records.Count; index++)
            {
                OmitRecord record = records[index];
                try
                {
                    // The patterns are anchored with ^ and $ by ParseInput, so every field must
                    // match in full. A null plan, server, type or path makes Regex.IsMatch throw,
                    // and that lands in the catch below.
                    if (Regex.IsMatch(monitoringPlan, record.monitoringPlan, RegexOptions.IgnoreCase) && Regex.IsMatch(server, record.where, RegexOptions.IgnoreCase) && Regex.IsMatch(what.type, record.type, RegexOptions.IgnoreCase) && Regex.IsMatch(what.path, record.what, RegexOptions.IgnoreCase))
                    {
                        return index;
                    }
                }
                catch
                {
                    Trace.TraceWarning(string.Format(Strings.GetString("warning_BadRegexRule"), what.type, what.path, index));
                    break;
                }
            }

            return -1;
        };

        /// <summary>
        /// A null argument becomes the localized "any" text before parsing, so that text goes
        /// through the same wildcard conversion as user input. The returned text is the raw line,
        /// not the regexes built from it.
        /// </summary>
        public static (string, bool) AddRecord(string mo, string where, string type, string what, bool isOmit)
        {
            bool ok = false;

            string recText = $"{mo ?? Strings.GetString("String_Any")}," +
                $"{where ?? Strings.GetString("String_Any")}," +
                $"{type ?? Strings.GetString("String_Any")}," +
                $"{what ?? Strings.GetString("String_Any")}";

            // isOmit false with isFromConfig true stores the record as an explicit inclusion,
            // which overrides config exclusions in AuxCheckRule.
            ok = ParseLine(recText, true, isOmit);

            return (recText, ok);
        }

        public static bool ParseLine(string line, bool isFromConfig = false, bool isOmit = true)
        {
            // Fields after the fourth are ignored, and a line with fewer than four fields leaves
            // the rest as empty strings. An empty pattern matches any input, because it is not
            // anchored.
            OmitHelper<OmitCollectHelper.OmitRecord, (string type, string path)>.OmitRecordFiller aux = (OmitRecord record, int index, string value) =>
            {
                switch (index)
                {
                    case 0: record.monitoringPlan = value; break;
                    case 1: record.where = value; break;
                    case 2: record.type = value; break;
                    case 3: record.what = value; break;
                }
            };
            return ParseLine(aux, line, isFromConfig, isOmit);
        }

        /// <summary>
        /// Describes record - set of rules to exclude data from collection.
        /// </summary>
        public class OmitRecord
        {
            public string monitoringPlan = string.Empty;
            public string where = string.Empty;
            public string type = string.Empty;
            public string what = string.Empty;
        }
    }
}
