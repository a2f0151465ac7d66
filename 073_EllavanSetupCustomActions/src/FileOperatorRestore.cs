using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace Ellavan.Setup.CustomActions
{
    class FileOperatorRestore
    {
        /// <summary>
        /// Restores from the newest timestamped backup of the component, SrcDir\&lt;timestamp&gt;\&lt;SubDirName&gt;:
        /// files to restore are copied back over the installed ones; files to merge go through
        /// FileBackupper, which keeps the installed file and appends the backup's lines it lacks.
        /// </summary>
        public static void Start(Session session, List<string> mergefiles, List<string> restorefiles)
        {
            session.Log($"{FileOperatorOptions.tracingShift1}Starting restore process");

            DirectoryInfo backupDir = FileOperatorOptions.SrcDir.GetDirectories()
                .Where(d => DateTime.TryParseExact(d.Name, FileOperatorOptions.TimestampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                .OrderByDescending(d => DateTime.ParseExact(d.Name, FileOperatorOptions.TimestampFormat, CultureInfo.InvariantCulture))
                .Select(d => new DirectoryInfo(Path.Combine(d.FullName, FileOperatorOptions.SubDirName)))
                .FirstOrDefault(d => d.Exists);
            if (backupDir == null)
            {
                session.Log($"{FileOperatorOptions.tracingShift2}No backup of '{FileOperatorOptions.SubDirName}' found in '{FileOperatorOptions.SrcDir}'. Restore skipped");
                return;
            }
            session.Log($"{FileOperatorOptions.tracingShift2}Restoring from '{backupDir}'");

            foreach (var item in FileOperator.GetFilePairs(restorefiles, backupDir, FileOperatorOptions.DstDir))
            {
                if (File.Exists(item.SourceFile))
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(item.DestFile));
                        File.Copy(item.SourceFile, item.DestFile, true);
                        session.Log($"{FileOperatorOptions.tracingShift3}Restored file {item.DestFile} successfully");
                    }
                    catch (Exception e)
                    {
                        session.Log($"{FileOperatorOptions.tracingShift3}Error: Failed to copy '{item.SourceFile}' to '{item.DestFile}': {e}");
                    }
                }
                else
                {
                    session.Log($"{FileOperatorOptions.tracingShift3}File '{item.SourceFile}' not found in backup. Restore skipped");
                }
            }

            foreach (var item in FileOperator.GetFilePairs(mergefiles, backupDir, FileOperatorOptions.DstDir))
            {
                if (File.Exists(item.SourceFile))
                {
                    // FileBackupper backs the backed-up file up beside the installed one
                    // ("/from="), then merges that newest backup into it ("/restore").
                    int exitcode = FileBackupper.MainClass.Main("/from=", Path.GetDirectoryName(item.SourceFile), item.DestFile);
                    if (exitcode == 0)
                        exitcode = FileBackupper.MainClass.Main("/restore", item.DestFile);
                    session.Log($"{FileOperatorOptions.tracingShift3}Merged file {item.DestFile}, exit code {exitcode}");
                }
                else
                {
                    session.Log($"{FileOperatorOptions.tracingShift3}File '{item.SourceFile}' not found in backup. Merge skipped");
                }
            }
        }
    }
}
