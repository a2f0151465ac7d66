using System;
using System.Globalization;
using FSCRLib.Properties;
using v = FSCRLib.NetAppFunctions.Helper.NonSdk.yk;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
    // <na:ms name="cifs-audit-get-iter">
    // http://hostname/na_admin/api/doc/cifs-audit-get-iter.html
    // http://hostname/na_admin/xml/cifs-audit-get-iter.xsd
    internal class NaCifsAudit
    {
        /// <summary>
        /// Every property below goes through this manager, so each get or set is a separate round
        /// trip to the storage system with the parameters given at construction.
        /// </summary>
        private ApiWrappers.NaOptionManager naOptionManager;

        #region Options

        /// <summary>
        /// These names are public for callers; the properties below look up their option keys
        /// through v.mv and do not use these constants.
        /// </summary>
        public const string CifsAuditEnabled =
            "cifs.audit.enable";

        public const string CifsAuditFileAccessEventsEnable =
            "cifs.audit.file_access_events.enable";

        public const string CifsAuditAutosaveOnsizeEnable =
            "cifs.audit.autosave.onsize.enable";

        public const string CifsAuditAutosaveFileLimit =
            "cifs.audit.autosave.file.limit";

        public const string CifsauditAutosaveOnSizeThreshold =
            "cifs.audit.autosave.onsize.threshold";

        public const string CifsAuditAutosaveOnTimeEnable =
            "cifs.audit.autosave.ontime.enable";

        public const string CifsAuditAutosaveOntimeInterval =
            "cifs.audit.autosave.ontime.interval";

        public const string CifsAuditLogSize =
            "cifs.audit.logsize";

        public const string CifsAuditSaveAs =
            "cifs.audit.saveas";

        public const string CifsAuditLiveViewEnable =
            "cifs.audit.liveview.enable";

        public const string CifsAuditAutosaveFileExtension =
            "cifs.audit.autosave.file.extension";

        #endregion

        // ReSharper disable once ConvertToAutoPropertyWithPrivateSetter
        public NaCifsAudit(NaConnectionParameters conParam)
        {
            this.naOptionManager = new ApiWrappers.NaOptionManager(conParam);
        }

        /// <summary>
        /// The continuous collection of audit events.
        /// </summary>
        public bool Enabled
        {
            get { return this.naOptionManager.GetBooleanOption(v.mv(912385882)); }
            // The setter throws NaResultException when the system does not report a passed status,
            // so a rejected value never fails silently.
            set { this.naOptionManager.SetOption(v.mv(912385882), ApiWrappers.NaOptionManager.ConvertBoolean(value)).CheckStatus(); }
        }

        /// <summary>
        /// Set to <c>true</c> to include file and directory access events in your change.log file. Default - false.
        /// </summary>
        public bool FileAccessEvents
        {
            get { return this.naOptionManager.GetBooleanOption(v.mv(912385906)); }
            set { this.naOptionManager.SetOption(v.mv(912385906), ApiWrappers.NaOptionManager.ConvertBoolean(value)).CheckStatus(); }
        }

        /// <summary>
        /// Set to true to automatically save the event log when its size reaches the size specified by the threshold. Default - false.
        /// </summary>
        public bool AutoSaveOnSize
        {
            get { return this.naOptionManager.GetBooleanOption(v.mv(912385997)); }
            set { this.naOptionManager.SetOption(v.mv(912385997), ApiWrappers.NaOptionManager.ConvertBoolean(value)).CheckStatus(); }
        }

        /// <summary>
        /// Specifies the file extension to be added to the saved file name. 
        /// If not set, the file name has no extension. Valid string should not contain '.', '/' or '\' characters. 
        /// If more than one files with same file extension, the latest one is saved. 
        /// Maximum length of the file extension is 50 characters.
        /// </summary>
        public string AutoSaveFileExtension
        {
            // The value is read back as the raw option string with no parsing.
            get { return this.naOptionManager.GetStringOption(v.mv(912345248)); }
            // The value is passed through unchanged; any length or character rules are left to the
            // storage system to enforce, and it reports a failure status if they are broken.
            set { this.naOptionManager.SetOption(v.mv(912345248), value).CheckStatus(); }
        }

        /// <summary>
        /// Set to the number of audit files to be saved. Range: 2 to 2000
        /// </summary>
        public int AutoSaveFileLimit
        {
            get { return this.naOptionManager.GetInt32Option(v.mv(912385830)); }
            // Invariant culture keeps the number free of group separators, so 2000 is sent as
            // "2000" whatever the local culture is.
            set { this.naOptionManager.SetOption(v.mv(912385830), value.ToString((IFormatProvider)CultureInfo.InvariantCulture)).CheckStatus(); }
        }

        /// <summary>
        /// Specifies the size of the change log file that triggers the autosave. The valid range is 50 MB to 2 GB.
        /// </summary>
        public AutosaveThreshold AutoSaveOnSizeThreshold
        {
            // The option comes back as text, and AutosaveThreshold.Parse turns it into the
            // structured value; a value it cannot parse fails here and not on the storage system.
            get { return AutosaveThreshold.Parse(naOptionManager.GetStringOption(v.mv(912385620))); }
            // Sent as AutosaveThreshold.ToString(), so that text must be in a form the storage
            // system accepts and that Parse can read back.
            set { this.naOptionManager.SetOption(v.mv(912385620), value.ToString()).CheckStatus(); }
        }

        /// <summary>
        /// Set to <code>true</code> to automatically save the event log at the intervals specified by the <c>cifs.audit.autosave.ontime.interval</c> option. Default - false.
        /// </summary>
        public bool AutoSaveOnTime
        {
            get { return this.naOptionManager.GetBooleanOption(v.mv(912385941)); }
            set { this.naOptionManager.SetOption(v.mv(912385941), ApiWrappers.NaOptionManager.ConvertBoolean(value)).CheckStatus(); }
        }

        /// <summary>
        /// Valid interval format is <c>number[h/m]</c>. For example, valid intervals are 30m, 3h, 24h. The valid range is 30 minutes (30m) to 6 days (144h).
        /// </summary>
        public string AutoSaveOnTimeInterval
        {
            get { return this.naOptionManager.GetStringOption(v.mv(912346955)); }
            // The interval text is not checked here; a malformed value shows up only as a failed
            // status from CheckStatus.
            set { this.naOptionManager.SetOption(v.mv(912346955), value).CheckStatus(); }
        }

        /// <summary>
        /// Specifies the maximum size of the change log. Valid range is 0 bytes to 200 MB. Default size is 100 MB.
        /// </summary>
        public long LogSize
        {
            // Read as Int64 because the byte counts can go beyond the Int32 range.
            get { return this.naOptionManager.GetInt64Option(v.mv(912385981)); }
            // Invariant culture for the same reason as AutoSaveFileLimit: a culture-specific
            // format could add separators the storage system would reject.
            set { this.naOptionManager.SetOption(v.mv(912385981), value.ToString((IFormatProvider)CultureInfo.InvariantCulture)).CheckStatus(); }
        }

        /// <summary>
        /// Specifies the saveas path.
        /// </summary>
        public string SaveAsFilePath
        {
            get { return this.naOptionManager.GetStringOption(v.mv(912346909)); }
            set { this.naOptionManager.SetOption(v.mv(912346909), value).CheckStatus(); }
        }

        /// <summary>
        /// Set to <c>true</c> to enable real-time monitoring of audit events (through the change notification). Default - false.
        /// </summary>
        public bool LiveView
        {
            get { return this.naOptionManager.GetBooleanOption(v.mv(912385799)); }
            set { this.naOptionManager.SetOption(v.mv(912385799), ApiWrappers.NaOptionManager.ConvertBoolean(value)).CheckStatus(); }
        }

    }
}
