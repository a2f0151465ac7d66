/*
 * Holds the per-run settings for processing a server: configuration, discovery and sync options,
 * monitoring plan and item identity, directories, timeouts and event log collection tuning. Nearly
 * every member is a plain get/set pair over a private field, so a value is whatever the caller
 * assigned, or the field default if nothing was assigned. The one piece of logic parses the
 * write-only CollectEventLogsFineTuning string into two read-only values,
 * UseDotNetToCollectEventLogs and PercentageEventLogSizeToUsePreExport, through private setters.
 * Until that string is assigned, those two stay at true and 25.
 */
namespace SCMLib.Impl
{
    using SCMLib;
    using SCMLib.ServerAnalysis;
    using SCMLib.TaskInfo.Version3;
    using System;
    using System.Collections.Concurrent;
    using System.ServiceProcess;

    internal class ServerProcessorOptions
    {
        private bool checkAuditAuto;
        private SCMLib.TaskInfo.Version3.Configuration configuration;
        private SCMLib.ServerAnalysis.ServerDiscoveryOptions discoveryOptions;
        /// <summary>
        /// Defaults to true, so the .NET collection path is chosen even if
        /// CollectEventLogsFineTuning is never assigned.
        /// </summary>
        private bool ets_UseDotNetCollection = true;
        /// <summary>
        /// Percent of event log size, 25 by default; SetEtsUseDotNet only writes values in the
        /// range 0 to 100.
        /// </summary>
        private int ets_UseDotNetCollection_PercentageEventLogSizeToUsePreExport = 0x19;
        private long etsLogRotationMaxBytes;
        private int etsLogRemoveRetentionMinutes;
        private bool isLocal;
        private string itemDisplayName;
        private string itemId;
        private string itemType;
        private string monitoringPlanId;
        private string monitoringPlanName;
        private TimeSpan getLogsTimeout;
        private bool removeOldSnapshotAndEventLogs;
        private string tempDir;
        private SCMLib.TaskInfo.Version3.SoftwareProviderSettings softwareProviderSettings;
        private SyncModeType syncMode;
        private SyncOptions syncOptions;
        private bool verify;
        private string workingDir;

        /// <summary>
        /// SyncOp starts as a fresh SyncOptions, so callers can read it without a null check; the
        /// strings and the configuration, discovery and provider settings start null.
        /// </summary>
        public ServerProcessorOptions()
        {
            this.SyncOp = new SyncOptions();
        }

        public SyncOptions SyncOp
        {
            get
            {
                return this.syncOptions;
            }
            set
            {
                this.syncOptions = value;
            }
        }

        public SCMLib.TaskInfo.Version3.Configuration Config
        {
            get
            {
                return this.configuration;
            }
            set
            {
                this.configuration = value;
            }
        }

        /// <summary>
        /// Backed by the verify field, not by checkAuditAuto; CheckAudit below is the property that
        /// uses checkAuditAuto.
        /// </summary>
        public bool ConfigureAuditAuto
        {
            get
            {
                return this.verify;
            }
            set
            {
                this.verify = value;
            }
        }

        public bool CheckAudit
        {
            get
            {
                return this.checkAuditAuto;
            }
            set
            {
                this.checkAuditAuto = value;
            }
        }

        public bool IsLocal
        {
            get
            {
                return this.isLocal;
            }
            set
            {
                this.isLocal = value;
            }
        }

        public string MonitoringPlanId
        {
            get
            {
                return this.monitoringPlanId;
            }
            set
            {
                this.monitoringPlanId = value;
            }
        }

        public SCMLib.ServerAnalysis.ServerDiscoveryOptions DiscoveryOptions
        {
            get
            {
                return this.discoveryOptions;
            }
            set
            {
                this.discoveryOptions = value;
            }
        }

        public long EtsLogRotationMaxBytes
        {
            get
            {
                return this.etsLogRotationMaxBytes;
            }
            set
            {
                this.etsLogRotationMaxBytes = value;
            }
        }

        public int EtsLogRemoveRetentionMinutes
        {
            get
            {
                return this.etsLogRemoveRetentionMinutes;
            }
            set
            {
                this.etsLogRemoveRetentionMinutes = value;
            }
        }

        /// <summary>
        /// Write-only: assigning a string reparses it at once and updates both
        /// UseDotNetToCollectEventLogs and PercentageEventLogSizeToUsePreExport; the raw text is
        /// not kept.
        /// </summary>
        public string CollectEventLogsFineTuning
        {
            set
            {
                this.SetEtsUseDotNet(value);
            }
        }

        /// <summary>
        /// Read-only to callers; it is changed only by SetEtsUseDotNet through
        /// SetUseDotNetCollection.
        /// </summary>
        public bool UseDotNetToCollectEventLogs
        {
            get
            {
                return this.ets_UseDotNetCollection;
            }
        }

        private void SetUseDotNetCollection(bool val)
        {
            this.ets_UseDotNetCollection = val;
        }

        public int PercentageEventLogSizeToUsePreExport
        {
            get
            {
                return this.ets_UseDotNetCollection_PercentageEventLogSizeToUsePreExport;
            }
        }

        private void SetPercentageEventLogSizeToUsePreExport(int val)
        {
            this.ets_UseDotNetCollection_PercentageEventLogSizeToUsePreExport = val;
        }

        /// <summary>
        /// Stays at TimeSpan.Zero unless a caller assigns it.
        /// </summary>
        public TimeSpan LogCollectingTimeout
        {
            get
            {
                return this.getLogsTimeout;
            }
            set
            {
                this.getLogsTimeout = value;
            }
        }

        public bool RemoveOldSnapshotAndEventLogs
        {
            get
            {
                return this.removeOldSnapshotAndEventLogs;
            }
            set
            {
                this.removeOldSnapshotAndEventLogs = value;
            }
        }

        public string WorkingDir
        {
            get
            {
                return this.workingDir;
            }
            set
            {
                this.workingDir = value;
            }
        }

        public string TempDir
        {
            get
            {
                return this.tempDir;
            }
            set
            {
                this.tempDir = value;
            }
        }

        public string MonitoringPlanName
        {
            get
            {
                return this.monitoringPlanName;
            }
            set
            {
                this.monitoringPlanName = value;
            }
        }

        public string ItemId
        {
            get
            {
                return this.itemId;
            }
            set
            {
                this.itemId = value;
            }
        }

        public string ItemType
        {
            get
            {
                return this.itemType;
            }
            set
            {
                this.itemType = value;
            }
        }

        public string ItemDisplayName
        {
            get
            {
                return this.itemDisplayName;
            }
            set
            {
                this.itemDisplayName = value;
            }
        }

        public SyncModeType SyncMode
        {
            get
            {
                return this.syncMode;
            }
            set
            {
                this.syncMode = value;
            }
        }

        public SCMLib.TaskInfo.Version3.SoftwareProviderSettings SoftwareProviderSettings
        {
            get
            {
                return this.softwareProviderSettings;
            }
            set
            {
                this.softwareProviderSettings = value;
            }
        }

        /// <summary>
        /// Parses a space-separated value of up to two words: a mode word, then a percentage. For
        /// example, "dotnet 40" gives true and 40, "1 150" gives true and 25 because 150 is out of
        /// range, "1" gives true and 25, and "0 50" gives false and leaves the percentage
        /// unchanged.
        /// </summary>
        private void SetEtsUseDotNet(string ets_UseDotNetCollection_Settings)
        {
            if (string.IsNullOrEmpty(ets_UseDotNetCollection_Settings))
            {
                Tracer.TraceInfo(Tracer.Level.Level100, "ETS UseDotNetLogCollection extension settings are empty. Default: UseDotNetCollection = true, PercentageEventLogSizeToUsePreExport = 25");
                // Null or empty input is treated as "1 25", so it ends in .NET mode with 25
                // percent, the same as the field defaults.
                ets_UseDotNetCollection_Settings = "1 25";
            }
            // Splitting on single spaces keeps empty entries, so "1  25" with two spaces yields
            // three items and is handled like any over-long value.
            string[] strArray = ets_UseDotNetCollection_Settings.Split(new char[] { ' ' });
            // More than two words is only logged. Parsing goes on with the first word, and since
            // the length is then not 2, the percentage falls back to 25.
            if (strArray.Length > 2)
            {
                Tracer.TraceInfo(Tracer.Level.Level100, "ETS extension settings \"" + ets_UseDotNetCollection_Settings + "\" value contains more than 2 words. Default: UseDotNetCollection = true, PercentageEventLogSizeToUsePreExport = 25");
            }
            // Split returns at least one element, so index 0 exists even for a string of only
            // spaces. In that case it is empty and falls to the unsupported branch.
            string str = strArray[0];
            // Both the word and the digit forms are accepted. Matching is case-sensitive, so
            // "DotNet" counts as unsupported.
            if ((str == "locale") || (str == "0"))
            {
                this.SetUseDotNetCollection(false);
            }
            else if ((str == "dotnet") || (str == "1"))
            {
                this.SetUseDotNetCollection(true);
            }
            else
            {
                Tracer.TraceInfo(Tracer.Level.Level100, "ETS setting \"" + strArray[0] + "\" value is unsupported. Default value is: \"dotnet\"");
                this.SetUseDotNetCollection(true);
            }
            // The percentage is parsed only in .NET mode; in the other mode the previous value is
            // kept, including one set by an earlier assignment.
            if (this.UseDotNetToCollectEventLogs)
            {
                if (strArray.Length == 2)
                {
                    int num;
                    // Both bounds are inclusive, so 0 and 100 are accepted.
                    if (int.TryParse(strArray[1], out num) && ((num >= 0) && (num <= 100)))
                    {
                        this.SetPercentageEventLogSizeToUsePreExport(num);
                    }
                    else
                    {
                        Tracer.TraceInfo(Tracer.Level.Level100, "ETS setting \"UseDotNetCollection_PercentageEventLogSizeToUsePreExport\" value \"" + strArray[1] + "\" exported percentage of file can not be parsed to integer number or does not fit integers range [0,100]. Default value is: \"25\"");
                        this.SetPercentageEventLogSizeToUsePreExport(0x19);
                    }
                }
                else
                {
                    Tracer.TraceInfo(Tracer.Level.Level100, "ETS setting is NOT set \"UseDotNetCollection_PercentageEventLogSizeToUsePreExport\". Default value is: \"25\"");
                    this.SetPercentageEventLogSizeToUsePreExport(0x19);
                }
            }
        }
    }
}
