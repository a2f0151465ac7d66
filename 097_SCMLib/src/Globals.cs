using System;
using System.IO;
using System.Text;

namespace SCMLib
{
    /// <summary>
    /// The library's fixed names and places: the agent service and its pipe, the data folders, the
    /// file extensions and delimiters of the stored sessions and snapshots.
    /// </summary>
    public static class Globals
    {
        public const string AgentServiceName = "EllavanWsaAgent";
        public const string AgentServiceDisplayName = "Ellavan Compression Service";
        public const string ObsoleteAgentServiceName = "SccrAgent";
        public const string ClientServiceName = "EllavanWsaCollector";
        public const string AgentPipeName = "EllavanNWAgentUL";

        /// <summary>
        /// The vendor and product folder below the common application data folder.
        /// </summary>
        public const string VendorProductPath = @"Ellavan\WSA";

        public const string AgentDataFolderName = "AgentData";

        public const string SessionFileExtension = ".ses";

        /// <summary>
        /// Joins the values of a multi-valued property in one text.
        /// </summary>
        public const string MultiValueDelim = "; ";

        /// <summary>
        /// Separates the name from the value in each pair of a property list ("name=value;").
        /// </summary>
        public static readonly string[] PropDelim = { "=" };

        /// <summary>
        /// The version whose sessions stored security descriptors as SDDL text.
        /// </summary>
        public static readonly Version Sccr30 = new Version(3, 0);

        /// <summary>
        /// The encoding of the snapshot dump files.
        /// </summary>
        public static Encoding EncodingDumpFile
        {
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// Where the host keeps its short-term data (sessions, queues, risk results).
        /// </summary>
        public static string ShortTermDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    VendorProductPath, "ShortTermStorage");
            }
        }

        public static string TraceLogPath { get; set; }
    }
}
