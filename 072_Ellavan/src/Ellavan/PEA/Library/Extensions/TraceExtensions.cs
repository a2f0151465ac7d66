/*
 * Writes a trace line only when the program's trace level is strictly above the threshold.
 */
using System.Diagnostics;

namespace Ellavan.PEA.Library.Extensions
{
    public static class TraceExtensions
    {
        public static void TraceByLevel(int thresholdLevel, string message)
        {
            if (Program.TraceLevel > thresholdLevel)
                Trace.WriteLine(message);
        }
    }
}
