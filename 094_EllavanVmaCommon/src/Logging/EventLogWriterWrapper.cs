/*
 * Fits event writing to a collection run. It shifts event ids for state-in-time runs, prefixes the
 * main argument, and drops events that match filter rules read from an ignore_errors.txt file next
 * to the executing assembly. The plan and item names go to the base class as extra strings, and
 * the same values feed the filter check. Omitted events never reach the base class, so they are
 * neither written nor counted in the summary.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Ellavan.Vma.Common.Properties;
using Ellavan.Spa.Common;

namespace Ellavan.Vma.Common.Logging
{
    public class EventLogWriterWrapper : EventLogWriter
    {
        private string monitoringPlan;
        private string item;
        private bool sit;
        private bool uploadSit;

        private static bool initFilter;

        /// <summary>
        /// Both names go to the base as extras; the base drops whichever is null or empty.
        /// </summary>
        public EventLogWriterWrapper(IEventLogWriter writer, bool isSit, bool isSitUpload, string monitoringPlan = null, string item = null)
            : base(writer, new[] { monitoringPlan, item })
        {
            this.sit = isSit;
            this.uploadSit = isSitUpload;
            this.monitoringPlan = monitoringPlan;
            this.item = item;
            InitFilter();
        }

        public override void AppendRecord(LogEventInfo record)
        {
            // Example: id 2002 becomes 2102 for a state-in-time collection and 2202 for a
            // state-in-time upload. The upload flag alone adds nothing.
            record.Id += sit ? (uploadSit ? 200 : 100) : 0;

            string message = record.MessageIndex > 1 ? monitoringPlan : null;
            // Read from the parameters before the base inserts extras. For GetCommonErrorEvent's
            // [target, error] the target is the first entry; with a single parameter the stored
            // item name is used instead.
            string target = record.MessageIndex > 2 ? ((record.Parameters.Count > 1) ? record.Parameters.First() : item) : null;
            // Uses the second parameter when there are two or more, otherwise the only one. An
            // empty list gets an empty string appended so there is always an argument to prefix.
            int argNo = record.Parameters.Count > 1 ? 1 : (record.Parameters.Count > 0 ? 0 : -1);
            if (argNo == -1)
            {
                argNo = 0;
                record.Parameters.Add(string.Empty);
            }
            // The prefixed value replaces the parameter in the record, so the prefix is part of
            // what gets written.
            string argument = record.Parameters[argNo] =
                (sit ? (uploadSit ? Resources.StateInTimeDataUploadPrefix : Resources.StateInTimeDataCollectionPrefix) : string.Empty) + record.Parameters[argNo];

            if (OmitErrorsHelper.IsMessageOmitted(message, target, argument))
            {
                Trace.TraceWarning("Event omitted: message='" + message + "', target='"
                                   + target + "', argument='" + argument + "'");
                return;
            }

            base.AppendRecord(record);
        }

        private static void InitFilter()
        {
            if (!initFilter)
            {
                // Set before reading, so a file that fails to load is not read again by later
                // instances.
                initFilter = true;
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ignore_errors.txt");
                try
                {
                    if (File.Exists(path))
                    {
                        using (var sr = new StreamReader(path, Encoding.UTF8))
                        {
                            do
                            {
                                var lines = sr.ReadLine().Trim();
                                // Lines are trimmed; blank lines and lines starting with '#' are
                                // skipped.
                                if (!string.IsNullOrEmpty(lines) && lines[0] != '#')
                                {
                                    if (!OmitErrorsHelper.ParseLine(lines))
                                    {
                                        Trace.TraceWarning("File " + Path.GetFileName(path) + " contains wrong line " + lines);
                                    }
                                }
                            } while (!sr.EndOfStream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Cannot read file " + path + " with error message: " + ex.Message + "; all messages considered as acceptable");
                }
            }
        }
    }
}
