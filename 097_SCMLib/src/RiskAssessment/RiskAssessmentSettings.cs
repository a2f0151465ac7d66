/*
 * Holds the risk-assessment settings: a home directory under the short-term root, upload and
 * reupload options read once from an XML file at construction, and per-risk counter parameters
 * fetched lazily from the configuration manager. Counter parameters are cached in a locked
 * dictionary keyed by a path built from the risk name, and a handler registered on first request
 * refills that cache. RiskResults groups one set of results with its collection time and upload
 * state, and can sort itself and compare its counters with another set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SCMLib.ConfigurationManagement;
using SCMLib.StateInTime.Library;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.RiskAssessment.Calculators;
using EllaVan.CommonHelper.IO;
using Ellavan.Interop.Storages;

namespace SCMLib.RiskAssessment
{
    public class RiskAssessmentSettings : IRiskSettings
    {
        #region Core
        public const string RiskAssessmentPath = "WSA\\RiskAssessment";

        public RiskAssessmentSettings(ConfigurationManager configurationManager, ITraceLogger trace)
        {
            _configurationManager = configurationManager;
            _trace = trace;
            _riskAssessmentHome = Path.Combine(Globals.ShortTermDir, RiskAssessmentPath);

            // The settings file sits directly in the home directory, named by the registry
            // settings constant plus ".xml".
            var riskSettingsFile = Path.Combine(RiskAssessmentHome, RiskAssessmentRegistryPath.Settings) + ".xml";
            var serializer = new SerializableObjectStorage<SettingsData>(riskSettingsFile, new XmlObjectSerializer<SettingsData>());

            try
            {
                _settings = serializer.Read();
            }
            catch (Exception ex)
            {
                // Any read failure, including a missing file, falls back to SettingsData defaults;
                // writing them back creates the file for the next run, and a failed write is
                // ignored so construction still succeeds.
                _settings = new SettingsData();
                trace.TraceInformation("Can not read risk settings file " + riskSettingsFile + ". Using defaults. " 
                    + ex.Message + Environment.NewLine);

                try { serializer.Write(_settings); }
                catch {}
            }
        }

        public string RiskAssessmentHome
        {
            get { return _riskAssessmentHome; }
        }

        /// <summary>
        /// Without createIfNotExists this only builds the path and never touches the disk.
        /// </summary>
        public string GetMonitoringPlanHome(string monitoringPlan, bool createIfNotExists = false)
        {
            var directory = RiskAssessmentHome;
            if (createIfNotExists)
                if (!System.IO.Directory.Exists(directory))
                {
                    // A failure creating the parent is swallowed here, but a failure creating the
                    // plan folder below reaches the caller.
                    try { System.IO.Directory.CreateDirectory(directory); }
                    catch { }
                }

            directory = Path.Combine(directory, monitoringPlan); 
            if (createIfNotExists)
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);

            return directory;
        }

        /// <summary>
        /// The file name is the unified date text plus the compressed results extension;
        /// ParseResulsFileName strips the extension to read the time back.
        /// </summary>
        public string GetRiskResultsFileName(DateTime time)
        {
            return SCSnapFunctions.GetUnifiedDate(time) + RiskResultsCompressedFileExt;
        }
        public DateTime ParseResulsFileName(string filename)
        {
            try { var time = SCSnapFunctions.ParseDateTime(Path.GetFileNameWithoutExtension(filename), string.Empty); return time; }
            catch { return DateTime.MinValue; }
        }

        public string RiskResultsFileExt { get { return RiskGeneralRegistryPath.Ext; } }
        public string RiskResultsCompressedFileExt { get { return RiskAssessmentRegistryPath.ResultsFileExt; } }

        public bool UploadIntermediateResults { get { return _settings.UploadIntermediateResults; } }
        public bool DoNotUploadUnchangedCounters { get { return _settings.DoNotUploadUnchangedCounters; } }
        public bool AllowConcurrentUpload { get { return _settings.AllowConcurrentUpload; } }

        public int ReuploadDelayOnStart { get { return _settings.ReuploadDelayOnStart; } }
        public int ReuploadRepeatInterval { get { return _settings.ReuploadRepeatInterval; } }
        public int ReuploadAttemptsCount { get { return _settings.ReuploadAttemptsCount; } }

        /// <summary>
        /// The stored flag is inverted, so a file with IgnoreRiskLifetime false (the default) turns
        /// lifetime checks on.
        /// </summary>
        public bool CheckRiskResultLifetime { get { return !_settings.IgnoreRiskLifetime; } }

        #endregion

        #region Risk Calculators configuration

        /// <summary>
        /// Maps each risk's configuration path to its latest parameter values; a null entry means
        /// registered but no usable value yet.
        /// </summary>
        private readonly IDictionary<string, string[]> _riskCounterSettings = new Dictionary<string, string[]>();

        public string[] GetRiskCounterParameters(string riskName, string parameterName)
        {
            try
            {
                var path = RiskAssessmentRegistryPath.RisksPropertiesPrefix + riskName + RiskAssessmentRegistryPath.RiskCounterPropertiesSuffix;
                lock (_riskCounterSettings)
                {
                    if (!_riskCounterSettings.ContainsKey(path))
                    {
                        // The null placeholder is added before registering, so the key exists at
                        // once and later calls for the same risk do not register a second handler.
                        _riskCounterSettings.Add(path, null);
                        // If the handler runs on this thread during registration, its nested lock
                        // succeeds because C# locks are reentrant, and this call returns the fresh
                        // value; otherwise the first call returns null.
                        _configurationManager.AddExternalSettingsHandler(path, delegate (Ellavan.AuditCore.IACNode node)
                        {
                            string[] value = null;
                            if (node != null)
                            {
                                try { value = node.GetAttributeMVString(parameterName); }
                                catch {}
                                finally
                                {
                                    // A missing node, a failed attribute read and an empty array
                                    // all become null, so callers see one "no value" case.
                                    if (value != null && value.Length == 0)
                                        value = null;
                                }

                            }

                            // Joins values for the log; for example {"a","b"} gives "a,b", and no
                            // values give null.
                            var valueStr = value != null ? value.Aggregate(string.Empty, (a, b) => a + b + ",").TrimEnd(',') : null;
                            _trace.TraceInformation(string.Format("WSA:RiskSettings: Got {0} new settings for {3} risk and {2} parameter {1}.", 
                                value != null ? value.Length : 0, valueStr, parameterName, riskName));
                            
                            lock (_riskCounterSettings)
                            {
                                _riskCounterSettings[path] = value;
                            }
                        }, true);
                    }
                    return _riskCounterSettings[path];
                }
            }
            catch (Exception ex)
            {
                _trace.TraceWarning("WSA:RiskSettings: Can not get settings for risk " + riskName + " from Configuration manager. " + ex.Message + Environment.NewLine);
                // Callers get null both on failure and when no value has arrived, so they cannot
                // tell the two apart.
                return null;
            }
        }
        #endregion


        #region Core
        private ConfigurationManager _configurationManager;
        private ITraceLogger _trace;
        private SettingsData _settings;
        private readonly string _riskAssessmentHome;
        #endregion

        /// <summary>
        /// Field initialisers are the defaults used when the file cannot be read: 120 for the start
        /// delay, 180 for the repeat interval, 10 reupload attempts, and every flag false.
        /// </summary>
        public class SettingsData
        {
            private bool _uploadIntermediateResults = false;
            private int _reuploadDelayOnStart = 120;
            private int _reuploadRepeatInterval = 180;
            private int _reuploadAttemptsCount = 10;
            private bool _doNotUploadUnchangedCounters;
            private bool _allowConcurrentUpload;
            private bool _ignoreRiskLifetime;

            public bool UploadIntermediateResults { get { return _uploadIntermediateResults; } set { _uploadIntermediateResults = value; } }

            public int ReuploadDelayOnStart { get { return _reuploadDelayOnStart; } set { _reuploadDelayOnStart = value; } }
            public int ReuploadRepeatInterval { get { return _reuploadRepeatInterval; } set { _reuploadRepeatInterval = value; } }
            public int ReuploadAttemptsCount { get { return _reuploadAttemptsCount; } set { _reuploadAttemptsCount = value; } }

            public bool DoNotUploadUnchangedCounters { get { return _doNotUploadUnchangedCounters; } set { _doNotUploadUnchangedCounters = value; } }

            public bool AllowConcurrentUpload { get { return _allowConcurrentUpload; } set { _allowConcurrentUpload = value; } }

            public bool IgnoreRiskLifetime { get { return _ignoreRiskLifetime; } set { _ignoreRiskLifetime = value; } }
        }
    }

    public class RiskResults
    {
        private List<RiskResult> _results;
        private DateTime _resultsTime = DateTime.MinValue;
        private UploadStatus _status = UploadStatus.NotUploaded;
        private DateTime _uploadTime;

        public List<RiskResult> Results { get { return _results; } set { _results = value; } }
        public DateTime LastCollectionTime { get { return _resultsTime; } set { _resultsTime = value; } }
        public UploadStatus UploadStatus { get { return _status; } set { _status = value; } }
        public DateTime UploadTime { get { return _uploadTime; } set { _uploadTime = value; } }

        /// <summary>
        /// Compares only the counters, position by position; times and upload status are ignored,
        /// and the same counters in a different order compare as different.
        /// </summary>
        internal bool TheSame(RiskResults other)
        {
            // Unequal result counts end the check early; for example 3 results against 2 return
            // false before any counter is looked at.
            if (other == null || Results.Count() != other.Results.Count())
                return false;

            for (int i = 0; i < Results.Count(); i++)
            {
                if (Results[i].Counters.Count() != other.Results[i].Counters.Count())
                    return false;
                for (int j = 0; j < Results[i].Counters.Length; j++)
                    if (!Results[i].Counters[j].TheSame(other.Results[i].Counters[j]))
                        return false;
            }
            return true;
        }
        /// <summary>
        /// Sorts the list in place with RiskResult.Order, which fixes the positions that TheSame
        /// compares.
        /// </summary>
        internal void Sort() { Results.Sort(RiskResult.Order); }
    }
}
