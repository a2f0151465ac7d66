/*
 * Static front for tracing. Verbose and debug messages go to optional subscribers and then to the
 * shared logger client. Errors go to System.Diagnostics tracing and set a flag shared by the whole
 * process. InitTracing registers a directory listener configured from app settings.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Logger.ObjectModel;

namespace Ellavan.Vma.Common.Logging
{
    public class TraceHelper
    {
        /// <summary>
        /// Static, so subscribers are shared by all callers and stay attached until removed.
        /// </summary>
        private static Action<string> onVerboseMessageLogged;
        private static Action<string> onDebugMessageLogged;
        private static bool errorsHappened;

        public static event Action<string> OnVerboseMessageLogged
        {
            add { onVerboseMessageLogged += value; }
            remove { onVerboseMessageLogged -= value; }
        }

        public static void TraceVerbose(string message)
        {
            if (onVerboseMessageLogged != null)
            {
                // Handlers run synchronously before the logger call, so a handler that throws
                // keeps the message from reaching the logger.
                onVerboseMessageLogged(message);
            }
            Ellavan.Common.Logger.Client.Logger.TraceVerbose(message);
        }

        public static event Action<string> OnDebugMessageLogged
        {
            add { onDebugMessageLogged += value; }
            remove { onDebugMessageLogged -= value; }
        }

        public static void TraceDebug(string message)
        {
            if (onDebugMessageLogged != null)
            {
                onDebugMessageLogged(message);
            }
            Ellavan.Common.Logger.Client.Logger.Debug(message);
        }

        /// <summary>
        /// TraceError sets the flag and nothing in this class clears it, so callers reset it by
        /// assigning false.
        /// </summary>
        public static bool ErrorsHappened
        {
            get { return errorsHappened; }
            set { errorsHappened = value; }
        }

        public static void TraceError(string message)
        {
            ErrorsHappened = true;
            Trace.TraceError(message);
        }

        public static Guid InitTracing(string path = null, string loggerName = null)
        {
            DirectoryListenerInfo md = new DirectoryListenerInfo();
            Ellavan.Common.Logger.ObjectModel.TraceLevel tLevel;
            // Each setting is applied only if it is present and parses. Otherwise the property
            // keeps the value DirectoryListenerInfo was constructed with. Enum.TryParse also
            // accepts numeric strings.
            if (Enum.TryParse(ConfigurationManager.AppSettings["traceSource_defaultLevel"], out tLevel))
            {
                md.Level = tLevel;
            }
            int filesCount;
            if (int.TryParse(ConfigurationManager.AppSettings["traceSource_DirectoryListener_FilesCount"], out filesCount))
            {
                md.FilesCount = filesCount;
            }
            int logSize;
            if (int.TryParse(ConfigurationManager.AppSettings["traceSource_DirectoryListener_LogSize"], out logSize))
            {
                md.LogSize = logSize;
            }
            if (path != null)
            {
                // Logs go to a Logs subfolder of the given path rather than the path itself.
                md.Path = Path.Combine(path, "Logs");
            }
            if (loggerName != null)
            {
                md.Name = loggerName;
            }

            Guid logId = Guid.NewGuid();
            Ellavan.Common.Logger.Client.Logger.AddDirectoryListener(md);
            return logId;
        }

        public static void RemoveTracing(Guid listenerGuid)
        {
        }
    }
}
