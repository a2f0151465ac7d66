using System;
using System.Diagnostics;
using System.IO;

namespace Ellavan.ADA.Common.Tracing
{
    /// <summary>
    /// Sends the process's trace to its log file: {folder}/{product}_{task}.log, the folder given or
    /// the product's Logs folder under the local application data.
    /// </summary>
    public static class AdTraceHelper
    {
        private static TextWriterTraceListener listener;

        public static string InitTracing(Guid productId, Guid serverId, string serverName, Guid taskId, string taskName, string logFolder)
        {
            string folder = string.IsNullOrEmpty(logFolder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ADAudit", "Logs")
                : logFolder;
            Directory.CreateDirectory(folder);
            string logFile = Path.Combine(folder, string.Format("{0}_{1}.log", productId, taskId));

            if (listener != null)
            {
                Trace.Listeners.Remove(listener);
                listener.Dispose();
            }
            listener = new TextWriterTraceListener(logFile);
            Trace.Listeners.Add(listener);
            Trace.AutoFlush = true;
            Trace.TraceInformation("Tracing started: product {0}, server {1} {2}, task {3} {4}", productId, serverId, serverName, taskId, taskName);
            return logFile;
        }
    }
}
