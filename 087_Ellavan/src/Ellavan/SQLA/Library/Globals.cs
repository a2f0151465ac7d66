using System.Text;
using Microsoft.Win32;

namespace Ellavan.SQLA.Library
{
    /// <summary>
    /// File names, extensions, encodings and setting names shared by the SQL auditing engine.
    /// </summary>
    public static class Globals
    {
        public const string TraceFileName = ".trc";
        public const string DmlSnapHistory = ".adt";
        public const string EtwFilterInput = ".csv";
        public const string HistoryInfoFileExt = ".err";

        // Attribute names of the connection settings node.
        public const string ActDmlCollectCommandTimeout = "DmlCollectCommandTimeout";
        public const string ActDmlManageCommandTimeout = "DmlManageCommandTimeout";
        public const string ActSnapshotCollectConnectionPoolCount = "SnapshotCollectConnectionPoolCount";
        public const string ActDeadlockRetryCount = "DeadlockRetryCount";
        public const string ActDeadlockRetryTimeout = "DeadlockRetryTimeout";
        public const string ActDmlClassificationBatchTimeout = "DmlClassificationBatchTimeout";
        public const string ActDmlClassificationRetryTimeout = "DmlClassificationRetryTimeout";
        public const string ActDmlClassificationTotalTimeout = "DmlClassificationTotalTimeout";

        public static readonly Encoding DumpErrorFileEncoding = Encoding.UTF8;
        public static readonly Encoding TraceFileEncoding = Encoding.Unicode;

        public static readonly RegistryConfiguration RegistryConfiguration = new RegistryConfiguration();

        /// <summary>
        /// The extension of a snapshot (dump) file.
        /// </summary>
        public static string DumpFileExt()
        {
            return ".snp";
        }

        /// <summary>
        /// The file name pattern of the snapshot files, without the extension.
        /// </summary>
        public static string DumpFnTemplate()
        {
            return "*";
        }

        /// <summary>
        /// The file name pattern of the session files.
        /// </summary>
        public static string SessionFileNameTemplate()
        {
            return "*" + ServerSessions.Version2.ServerConfiguration.SnapshotFileExtension;
        }
    }

    /// <summary>
    /// The engine's switches kept in the registry (HKLM\SOFTWARE\Ellavan\SQLA).
    /// </summary>
    public class RegistryConfiguration
    {
        public const string RegistryKey = @"SOFTWARE\Ellavan\SQLA";

        /// <summary>
        /// Large scale mode: table indexes are left out of the snapshot.
        /// </summary>
        public bool LSSEnabled
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(RegistryKey))
                {
                    object value = key?.GetValue("LSSEnabled");
                    return value != null && System.Convert.ToInt32(value) != 0;
                }
            }
        }
    }
}
