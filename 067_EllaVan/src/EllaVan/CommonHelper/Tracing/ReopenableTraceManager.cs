/*
 * Sets up process-wide file tracing. InitTracing names a log file after the entry assembly,
 * registers a RollingFileTraceListener with System.Diagnostics.Trace and logs environment details
 * through EnvironmentTraceHelper. The listener is kept in a static field so UpdateTraceParams can
 * later change its reopen interval and level, together with TraceHelper.TraceLevel.
 * UpdateTraceParams must run after InitTracing, since _listener is null until then.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EllaVan.CommonHelper.Tracing
{
    public class ReopenableTraceManager
    {
        private static RollingFileTraceListener _listener;

        private static Assembly GetAssembly()
        {
            // The entry assembly can be null when the process was not started from a managed
            // executable, and the fallbacks keep the log name and folder derivable.
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly();
            }
            return assembly;
        }

        public static void InitTracing()
        {
            InitTracing(null, null);
        }

        public static void InitTracing(string folderPath)
        {
            InitTracing(folderPath, null);
        }

        public static void InitTracing(string folderPath, string fileNameSuffix)
        {
            var assemb = GetAssembly();
            string fileName;
            // For example, an assembly at C:\app\Svc.exe with suffix "A" logs to C:\app\Svc_A.log;
            // without a suffix the file is Svc.log.
            if (string.IsNullOrEmpty(fileNameSuffix))
                fileName = Path.GetFileNameWithoutExtension(assemb.Location);
            else
                fileName = Path.GetFileNameWithoutExtension(assemb.Location) + "_" + fileNameSuffix;

            if (string.IsNullOrEmpty(folderPath))
                folderPath = Path.GetDirectoryName(assemb.Location); //If the folder does not specified use assembly path
            string actualPath = folderPath;

            // Creation failures are swallowed, so initialization goes on even when the folder
            // cannot be created.
            try //For gMSA accounts
            {
                if (!Directory.Exists(actualPath))
                    Directory.CreateDirectory(actualPath);
            }
            catch (Exception)
            {
                //ignore
            }
            
            // Each call replaces the stored listener and adds one more to Trace.Listeners, while
            // earlier listeners stay registered.
            _listener = new RollingFileTraceListener(Path.Combine(actualPath, fileName + ".log"));

            AddListener(_listener);
            InitEnvironmentTracing(assemb);
        }

        public static void UpdateTraceParams(TracingSettings settings)
        {
            UpdateTraceParams(settings.ReopenTimeMsec, settings.Level);
        }

        public static void UpdateTraceParams(int ReopenTimeMilliseconds, RichTraceLevel traceLevel)
        {
            Trace.TraceInformation("Trace params updating - reopen in {0} ms, trace level {1}", ReopenTimeMilliseconds, traceLevel);
            _listener.SetTraceLevel(ReopenTimeMilliseconds, traceLevel);
            TraceHelper.TraceLevel = traceLevel;
        }

        private static void AddListener(TraceListener traceListener)
        {
            try
            {
                Trace.Listeners.Add(traceListener);
                // With AutoFlush set, Trace calls Flush on the listeners after every write.
                Trace.AutoFlush = true;
            }
            catch (Exception ex)
            {
                string str = "Error in adding listener [" + ex.ToString();

                Trace.TraceError(str);
            }
        }

        private static void InitEnvironmentTracing(Assembly assemb)
        {
            try
            {
                Trace.TraceInformation("Initializing environment tracing");
                EnvironmentTraceHelper.TraceEnvironmentInformation(assemb);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error in Initializing environment tracing [" + ex.ToString());
            }
        }
    }
}
