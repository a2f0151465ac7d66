using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Logging
{
    public static partial class LogUtils
    {
        private static readonly global::Common.Logging.ILog Log = global::Common.Logging.LogManager.GetLogger(typeof(LogUtils));

        /// <summary>
        /// Appends the entry and flushes it at once; a null writer only traces the entry. A failing
        /// writer is traced, never thrown, so health logging never stops the caller's job.
        /// </summary>
        public static void LogEvent(this IDataSetWriter<LogEventInfo> writer, LogEventInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            Log.Debug(info);
            if (writer == null)
            {
                return;
            }
            try
            {
                writer.AppendRecord(info);
                writer.Flush();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format(CultureInfo.InvariantCulture, "Cannot write health event {0}.", info), ex);
            }
        }

        public static void LogUnexpectedError(IDataSetWriter<LogEventInfo> writer, LogEventInfo info)
        {
            LogEvent(writer, info);
        }

        /// <summary>
        /// A one-line description of an event object for trace messages.
        /// </summary>
        public static string GetEventInfo(object evt)
        {
            if (evt == null)
            {
                return "<null>";
            }
            var values = evt.GetType().GetProperties().Where(x => x.CanRead && x.GetIndexParameters().Length == 0)
                .Select(x => x.Name + "=" + Convert.ToString(x.GetValue(evt, null), CultureInfo.InvariantCulture));
            return evt.GetType().Name + " {" + string.Join(", ", values) + "}";
        }

        /// <summary>
        /// The file names of the NLog file targets configured beside the program (NLog.config) or
        /// in its own configuration file; ${basedir} is the program's folder.
        /// </summary>
        public static IEnumerable<string> GetConfiguredNLogFileNames()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var files = new[] { Path.Combine(baseDir, "NLog.config"), AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var result = new List<string>();
            foreach (var file in files.Where(x => !string.IsNullOrEmpty(x) && File.Exists(x)))
            {
                try
                {
                    var names = XDocument.Load(file).Descendants().Where(x => x.Name.LocalName == "target")
                        .Select(x => (string)x.Attribute("fileName")).Where(x => !string.IsNullOrEmpty(x))
                        .Select(x => Path.GetFullPath(x.Replace("${basedir}", baseDir).Trim('"')));
                    result.AddRange(names);
                }
                catch (Exception ex)
                {
                    Log.Warn(string.Format(CultureInfo.InvariantCulture, "Cannot read NLog targets from {0}.", file), ex);
                }
            }
            return result;
        }
    }
}
