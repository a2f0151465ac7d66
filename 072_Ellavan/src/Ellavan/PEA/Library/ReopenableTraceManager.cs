/*
 * Sets up file tracing through a RollingFileTraceListener. Each public InitTracing overload
 * reaches the private one, which picks a log path, creates the folder if needed, registers the
 * listener with System.Diagnostics.Trace with auto-flush on, and writes environment details.
 * UpdateTraceParams later changes the rotation interval on the listener kept in a static field, so
 * InitTracing must run before it. Calling InitTracing again registers an additional listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Ellavan.PEA.Library
{
    public static class ReopenableTraceManager
    {
        #region Public

        public static void InitTracing()
        {
            // A null folder and a null suffix fall back to the assembly's own directory and its
            // bare file name.
            InitTracing(null, null);
        }

        public static void InitTracing(string folderPath)
        {
            InitTracing(folderPath, null, GetLibAssembly());
        }

        public static void InitTracing(string folderPath, string fileNameSuffix)
        {
            InitTracing(folderPath, fileNameSuffix, GetLibAssembly());
        }

        /// <summary>
        /// Only reopenTimeMilliseconds is passed to the listener; traceLevel appears only in the
        /// logged message.
        /// </summary>
        public static void UpdateTraceParams(int reopenTimeMilliseconds, RichTraceLevel traceLevel = RichTraceLevel.Info)
        {
            Trace.TraceInformation("Setting trace listener parameters (reopen time = {0} ms, trace level = {1})", reopenTimeMilliseconds, traceLevel);
            _reopenableTrace.SetRotationInterval(reopenTimeMilliseconds);
        }
        #endregion

        #region Private/internal

        private static Assembly GetLibAssembly()
        {
            Assembly parentAssembly = Assembly.GetEntryAssembly();
            // The entry assembly is null when no managed entry point started the process, so the
            // calling assembly is used, then the executing one.
            if (parentAssembly == null)
                parentAssembly = Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly();
            return parentAssembly;
        }

        private static void InitTracing(string folderPath, string fileNameSuffix, Assembly assembly)
        {
            // Example: an assembly at C:\App\Tool.exe with suffix svc and no folder gives the log
            // path C:\App\Tool-svc.log.
            string fileName = (String.IsNullOrEmpty(fileNameSuffix))
                ? Path.GetFileNameWithoutExtension(assembly.Location)
                : Path.GetFileNameWithoutExtension(assembly.Location) + "-" + fileNameSuffix;
            if (String.IsNullOrEmpty(folderPath))
                folderPath = Path.GetDirectoryName(assembly.Location);
            string traceFilePath = folderPath;
            // A failure to create the folder is ignored, and the listener is still created with
            // that path.
            try
            {
                if (!Directory.Exists(traceFilePath))
                    Directory.CreateDirectory(traceFilePath);
            }
            catch(Exception)
            {
            }
            _reopenableTrace = new RollingFileTraceListener(Path.Combine(traceFilePath, fileName + ".log"));
            AddTraceListener(_reopenableTrace);
            TraceEnvironment(assembly);
        }        

        private static void AddTraceListener(TraceListener listener)
        {
            try
            {
                Trace.Listeners.Add(listener);
                const bool AUTO_FLUSH_ENABLED = true;
                Trace.AutoFlush = AUTO_FLUSH_ENABLED;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Could not register trace listener. " + ex.ToString());
            }
        }

        private static void TraceEnvironment(Assembly assembly)
        {
            try
            {
                const string EnvironmentInformationPrefix = "Environment information:";
                Trace.TraceInformation(EnvironmentInformationPrefix);

                EnvironmentTraceHelper.TraceEnvironmentInformation(assembly);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error while logging environment: " + ex.ToString());
            }
        }

        private static RollingFileTraceListener _reopenableTrace;
        #endregion
    }
}
