using Ellavan.Vma.Common.Configurations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.Vma.Common
{
    public class CmdLineParser
    {
        /// <summary>
        /// The map folder id is taken from args[0] and is validated there.
        /// </summary>
        public static string GetTraceLogName(string[] args, bool isSit)
        {
            return GetTraceLogName(GetMapFolderId(args), isSit);
        }

        public static string GetTraceLogName(string mapfolderId, bool isSit)
        {
            string sitSifix = isSit ? ".sit" : string.Empty;
            // For example, id "X" with isSit set gives "Collector.log.sit.collector.X.log".
            return CollectorConfigStorePaths.DefaultLogName + sitSifix + ".collector." + mapfolderId + ".log";
        }

        public static void TraceArgs(string[] args)
        {
            Trace.TraceInformation("Application started with arguments " + string.Join(";", args));
        }

        public static string GetMapFolderId(string[] args)
        {
            // Collector entry point pass collector path as first argument, e.g file system one
            // receives: "<file path>\{14195EC1-D51A-4AF2-94B2-EA8DC3FDF29D}"
            if (args.Length == 0 || args[0].Length != Guid.Empty.ToString().Length * 2 + 1)
                throw new ArgumentException("No valid arguments were specified");
            return args[0];
        }

        public static string GetApiAssembliesFolderName(string[] args)
        {
            if (args.Length <= 1)
                throw new ArgumentException(
                        "Invalid arguments. The second argument must containg folder name which contains supported assemblies.");
            return args[1];
        }

        /// <summary>
        /// Retrives a collection of parameters from a string. Determines a parameter by a whitespace symbol.
        /// </summary>
        /// <param name="str">A string with whitespace-separated parameters.</param>
        public static IEnumerable<string> GetTaskParameters(string str)
        {
            // Consecutive spaces produce empty entries, and a null string throws.
            return str.Split(' ');
        }
    }
}
