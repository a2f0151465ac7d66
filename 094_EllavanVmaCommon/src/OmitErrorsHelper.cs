using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaLio;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Helps to decide whether an error message should be omitted.
    /// </summary>
    public class OmitErrorsHelper : OmitHelper<OmitErrorsHelper.OmitRecord, string>
    {
        /// <summary>
        /// Check if message matches a record in Ignores.
        /// </summary>
        /// <param name="monitoringPlan">MP name to check, or <b>null</b> to not account Monitoring Plan filter at all</param>
        /// <param name="item">Item name to check, or <b>null</b> to not account Item filter at all</param>
        /// <param name="message">Message content to check</param>
        /// <returns><b>true</b> if requested message should be skipped, <br/> <b>false</b> otherwise</returns>
        public static bool IsMessageOmitted(string monitoringPlan, string item, string message)
        {
            // A null plan or item skips that filter, but a null message never matches any record.
            return IsOmitted(ErrorRecordChecker, monitoringPlan, item, message);
        }

        /// <summary>
        /// The message is matched with Singleline, so '.' in a pattern can span line breaks in a
        /// multi-line message. A bad pattern stops the scan of this list and returns -1.
        /// </summary>
        static readonly OmitChecker ErrorRecordChecker = (monitoringPlan, item, message, records) =>
        {
            for (int index = 0; index < records.Count; index++)
            {
                OmitRecord record = records[index];
                try
                {
                    if (monitoringPlan == null || Regex.IsMatch(monitoringPlan, record.monitoringPlan, RegexOptions.IgnoreCase))
                    {
                        if (item == null || Regex.IsMatch(item, record.where, RegexOptions.IgnoreCase))
                        {
                            if (message != null && Regex.IsMatch(message, record.message, RegexOptions.IgnoreCase | RegexOptions.Singleline))
                            {
                                return index;
                            }
                        }
                    }
                }
                catch
                {
                    Trace.TraceWarning(string.Format(Strings.GetString("warning_BadRegexRule"), message, index));
                    break;
                }
            }

            return -1;
        };

        /// <summary>
        /// Uses its own parsing: empty fields are refused, wildcards stay on for every field and \n
        /// escapes are kept. The line must have exactly three fields. Records always go to the file
        /// list, so they are checked before any config list.
        /// </summary>
        public static bool ParseLine(string line)
        {
            // The first argument returns false for every field index, so an empty field makes
            // ParseInput return null and the line is rejected.
            List<string> lst = ParseInput(line, (c) => false, null, true);
            if (lst != null)
            {
                if (lst.Count() == 3)
                {
                    fileOmitRecords.Add(new OmitRecord()
                    {
                        monitoringPlan = lst[0],
                        where = lst[1],
                        message = lst[2]
                    });
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Describes record - set of rules to omit error messages.
        /// </summary>
        public class OmitRecord
        {
            public string monitoringPlan = string.Empty;
            public string @where = string.Empty;
            public string message = string.Empty;
        }
    }
}
