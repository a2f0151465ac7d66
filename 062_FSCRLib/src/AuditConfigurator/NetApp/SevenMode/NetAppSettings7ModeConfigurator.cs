/*
 * Reads the current CIFS audit configuration of a 7-Mode filer, compares each setting with a fixed
 * target and calls the matching handler method for every mismatch. Boolean settings are reported
 * with their current value, and numeric ones with the target first and the current value second.
 * The handler decides whether to describe, collect or apply them. The retention check also reads
 * free disk space on the log share, and any failure there goes to the handler's OnError.
 */
using System;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.SevenMode;
using FSCRLib.VolumeManagement;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FSCRLib.AuditConfigurator.NetApp.SevenMode
{
    /// <summary>
    /// Class for NetApp audit configuration
    /// </summary>
    internal class NetAppSettings7ModeConfigurator
    {
        private string serverName;
        /// <summary>
        /// Created once per configurator from the connection parameters; every property read in
        /// CheckSettings goes through it.
        /// </summary>
        private NaCifsAudit naCifsAudit;
        private NaConnectionParameters connectionParameters;

        public NetAppSettings7ModeConfigurator(NaConnectionParameters connectionParameters, string serverName)
        {
            this.connectionParameters = connectionParameters;
            this.serverName = serverName;
            this.naCifsAudit = new NaCifsAudit(connectionParameters);
        }

        /// <summary>
        /// Check audit settings
        /// </summary>
        /// <param name="settingHandler"></param>
        /// <returns>True if there are no problems</returns>
        public bool CheckSettings(INetAppSettings7ModeHandler settingHandler)
        {
            bool success = true;
            // The checks are independent: every mismatch is reported in this fixed order even
            // after the first failure, and any one of them makes the method return false.
            if (!naCifsAudit.Enabled)
            {
                settingHandler.OnCifsAudit(false);
                success = false;
            }

            if (!naCifsAudit.FileAccessEvents)
            {
                settingHandler.OnCifsAuditFileAccess(false);
                success = false;
            }
            
            if (naCifsAudit.LiveView)
            {
                settingHandler.OnCifsAuditLiveView(true);
                success = false;
            }

            if (!naCifsAudit.AutoSaveOnSize)
            {
                settingHandler.OnLogAutosaveOnSize(false);
                success = false;
            }

            if (naCifsAudit.AutoSaveOnTime)
            {
                settingHandler.OnLogAutosaveOnTime(true);
                success = false;
            }

            AutosaveThreshold oldThreshold = naCifsAudit.AutoSaveOnSizeThreshold;
            // The target is autosave at 75 percent of the log size.
            AutosaveThreshold newThreshold = new AutosaveThreshold(75, AutosaveThreshold.ThresholdFormat.Percent);
            if (!newThreshold.Equals(oldThreshold))
            {
                settingHandler.OnLogThreshold(newThreshold, oldThreshold);
                success = false;
            }

            long logSize = naCifsAudit.LogSize;
            // This is 300 MiB, or 314,572,800 bytes, which fits in int, so the multiplication does
            // not overflow.
            long newLogSize = 300 * 1024 * 1024;
            if (logSize != newLogSize)
            {
                settingHandler.OnLogSize(newLogSize, logSize);
                success = false;
            }

            try
            {
                // The directory of the save-as path, with backslashes turned to forward slashes,
                // is used to look up the share that holds the logs.
                string shareLogDirectory = Path.GetDirectoryName(naCifsAudit.SaveAsFilePath).Replace('\\', '/');
                string shareLogPath = Funcs.Combine(serverName, 
                    NetAppLogGrabber2.FindLogSharePath(connectionParameters,
                    serverName, shareLogDirectory));
                string drive = @"\\" + shareLogPath + @"\C$\";
                long freeBytesAvailable;
                long totalNoOfBytes;
                long totalNoOfFreeBytes;

                if (!VolumeManagement.VolumeManagement.GetDiskFreeSpaceEx(drive, out freeBytesAvailable, out totalNoOfBytes, out totalNoOfFreeBytes))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                int logLimit = naCifsAudit.AutoSaveFileLimit;
                // This uses the current log size and threshold read from the filer, not the
                // targets above. For example, 107,374,182,400 bytes free and a threshold of
                // 235,929,600 bytes give 455, which is halved to 227 files.
                long thresholdSize = naCifsAudit.AutoSaveOnSizeThreshold.GetSizeInBytes(naCifsAudit.LogSize);
                int newRetentionFiles = (int)(totalNoOfFreeBytes / thresholdSize / 2);

                if (logLimit != newRetentionFiles)
                {
                    settingHandler.OnLogAutosaveFileLimit(newRetentionFiles, logLimit);
                    success = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure in this block, including a zero threshold size in the division, is
                // passed to OnError and leaves success unchanged.
                settingHandler.OnError(Properties.Resources.FailedToConfigureFileRetentionFile, ex);
            }

            return success;
        }
    }
}
