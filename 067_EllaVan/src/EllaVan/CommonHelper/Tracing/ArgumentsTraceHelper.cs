using System;
using System.Diagnostics;
using System.Linq;

namespace EllaVan.CommonHelper.Tracing
{
    /// <summary>
    /// Provides functionality to trace command line arguments
    /// </summary>
    public class ArgumentsTraceHelper
    {
        /// <summary>
        /// Write a trace about command line arguments
        /// </summary>
        /// <param name="args">The command line arguments</param>
        public static void TraceArguments(string[] args)
        {
            // A null array is traced differently from an empty one. An empty array gives an empty
            // list after the colon.
            if (args != null)
            {
                Trace.TraceInformation(@"Received command line arguments: {0}",
                    String.Join(@",", args));
            }
            else
            {
                Trace.TraceInformation(@"No command line arguments received");
            }
        }
    }
}
