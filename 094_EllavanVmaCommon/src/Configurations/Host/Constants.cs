namespace Ellavan.Vma.Common.Configurations.Host
{
    /// <summary>
    ///     The constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        ///     The host's worker: the snapshot collector (016) beside the host, started once per scope
        ///     item with "&lt;hostGuid&gt;-&lt;itemGuid&gt; &lt;apiFolder&gt;" and the flags below.
        /// </summary>
        public static readonly string powershellPath =
            System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "VMwareDataCollector.exe");

        /// <summary>
        ///     Between the host's id and the scope item's id in a worker's instance name.
        /// </summary>
        public const string InstanceNameSeparator = "-";

        /// <summary>
        ///     The collector switch of a daemon run: its monitor mode.
        /// </summary>
        public const string RunAsDaemonFlag = "--monitor";

        /// <summary>
        ///     The collector switch of a run that collects activity records: its state-in-time run.
        /// </summary>
        public const string CollectChangesFlag = "--run-by=host";

        /// <summary>
        ///     The task result file: one line of result flags per run.
        /// </summary>
        public static class TaskResultFile
        {
            public const string FileName = "Ellavan.Host.result";
        }

        /// <summary>
        ///     The protocol version file, which keeps the e-mail notification retry count.
        /// </summary>
        public static class ProtocolVersionFile
        {
            public const string FileName = "Ellavan.Host.protocol";
        }

        /// <summary>
        ///     The map file.
        /// </summary>
        public static class MapFile
        {
            /// <summary>
            ///     The file name.
            /// </summary>
            public const string FileName = "Ellavan.Host.map";

            /// <summary>
            ///     The mutex name.
            /// </summary>
            public const string MutexName = @"Global\E18BE785B44A4FC5BE3ACE62AD2235EF";
        }
    }
}
