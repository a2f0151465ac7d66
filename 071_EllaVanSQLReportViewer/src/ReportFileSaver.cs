/*
 * Writes rendered subscription report bytes to a new file in the Subscription data folder,
 * resolved through DefaultDataPathResolver and created if missing, and returns the full path of
 * that file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.DataPathResolver;
using EllaVan.ChangeReporterConfigurator;
namespace EllaVan.SQLReportViewer
{
    public class ReportFileSaver
    {
        // Fields
        private static readonly string SubscriptionFileFolder = "Subscription";

        // Methods
        public static string SaveReportFile(SubscriptionModel subscription, Report report,
            byte[] contents, string fileNameExtension)
        {
            string path = DefaultDataPathResolver.Instance.ResolveDataPath(SubscriptionFileFolder);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            Guid subscriptionId = Guid.NewGuid();
            // The file name is a new GUID as 32 hex digits without separators, then the
            // subscription name, a dot and fileNameExtension. fileNameExtension should therefore
            // have no leading dot, and the fresh GUID keeps repeated saves of one subscription
            // apart.
            string text = Path.Combine(path, subscriptionId.ToString("N") + subscription.Name + "." + fileNameExtension);
            SaveToFile(text, contents);
            return text;
        }

        private static void SaveToFile(string path, byte[] contents)
        {
            Trace.TraceInformation("Saving subscription file. Path {0}", new object[]
            {
                path
            });
            FileInfo fileInfo = new FileInfo(path);
            // Any existing file at the path is deleted first. The directory is also created here,
            // so SaveToFile works for any path and not only for those built by SaveReportFile.
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }
            File.WriteAllBytes(path, contents);
        }
    }
}
