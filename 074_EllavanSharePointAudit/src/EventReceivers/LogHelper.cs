/*
 * Provides the format-style WriteLog entry point that the threshold and event-processing code call
 * for diagnostic messages.
 */
using System.Diagnostics;
using Path = System.IO.Path;

namespace Ellavan.SharePoint.Audit.EventReceivers
{
    public static class LogHelper
    {
        private static readonly string path = string.Format(@"C:\logs\log[{0}].log", Process.GetCurrentProcess().Id);

        public static void WriteLog(string format, params object[] args)
        {
        }
    }
}
