using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;

namespace Ellavan.Setup.CustomActions
{
    class ReportsOperator
    {
        private const string ReportsFolderName = "Reports";

        /// <summary>
        /// Copies the Reports folder under CommonAppDir, subfolders included, into the run's
        /// timestamped backup root. A missing folder is logged and skipped.
        /// </summary>
        public static void BackupReportsFolder(Session session, string backupRoot)
        {
            DirectoryInfo reportsDir = new DirectoryInfo(Path.Combine(FileOperatorOptions.CommonAppPath, ReportsFolderName));
            session.Log($"{FileOperatorOptions.tracingShift1}Starting backup of '{reportsDir.FullName}'");
            if (!reportsDir.Exists || string.IsNullOrEmpty(backupRoot))
            {
                session.Log($"{FileOperatorOptions.tracingShift2}Folder '{reportsDir.FullName}' not found. Backup skipped");
                return;
            }

            string destRoot = Path.Combine(backupRoot, ReportsFolderName);
            foreach (FileInfo file in reportsDir.GetFiles("*", SearchOption.AllDirectories))
            {
                string destFile = Path.Combine(destRoot, file.FullName.Substring(reportsDir.FullName.Length).TrimStart(Path.DirectorySeparatorChar));
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                    File.Copy(file.FullName, destFile, true);
                    session.Log($"{FileOperatorOptions.tracingShift3}Copied file {file.FullName} successfully");
                }
                catch (Exception e)
                {
                    session.Log($"{FileOperatorOptions.tracingShift3}Error: Failed to copy '{file.FullName}' to '{destFile}': {e}");
                }
            }
        }
    }
}
