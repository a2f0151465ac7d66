/*
 * Gathers per-plan usage statistics (named durations and per-server flags), keeps each plan's data
 * in a UsageStatistics.json file in the plan folder, and sends it through the injected sender. It
 * also reports change records from several omits folder categories, with chosen comma-separated
 * fields replaced by CRC values. CreatePlan loads or creates a PlanStatistic, the Update methods
 * aggregate into it under a lock on that instance, and Refresh sends plans older than 24 hours (or
 * all plans when forced), resets them and saves changed ones. A configuration handler switches
 * gathering on and off; switching on delays the first forced send by one minute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Ellavan.AuditCore;
using Ellavan.Common;
using Ellavan.Common.UsageStatistics;
using Ellavan.Common.UsageStatistics.Aggregators;
using Ellavan.WSA;
using Ellavan.WSA.ChangesProcessing;
using Ellavan.WSA.Common;


namespace SCMLib.UsageStatistics
{

    public class UsageStatisticUpdater
    {

        /// <summary>
        /// Holds one plan's data. Only Durations, Flags and CollectingSince are data members, so
        /// IsModified and PlanFile are not written to the JSON file. CreatePlan sets PlanFile again
        /// after reading, and IsModified is false after loading. KnownType lets the data-contract
        /// serializer handle AverageDurationCounter instances held by the aggregator.
        /// </summary>
        [Serializable]
        [DataContract]
        [KnownType(typeof(AverageDurationCounter))]
        public class PlanStatistic
        {
            private bool _isModified;
            private string _planFile;

            /// <summary>
            /// These initializers run for new instances. A deserialized instance takes its values
            /// from the JSON instead, because data-contract deserialization does not run field
            /// initializers.
            /// </summary>
            private DateTime _collectingSince = DateTime.UtcNow;
            private CounterAggregator<AverageDurationCounter, TimeSpan> _durations = new CounterAggregator<AverageDurationCounter, TimeSpan>();
            private FlagsAggregator _flags = new FlagsAggregator();

            [DataMember]
            public CounterAggregator<AverageDurationCounter, TimeSpan> Durations
            {
                get { return _durations; }
                set { _durations = value; }
            }

            [DataMember]
            public FlagsAggregator Flags
            {
                get { return _flags; }
                set { _flags = value; }
            }

            [DataMember]
            public DateTime CollectingSince
            {
                get { return _collectingSince; }
                set { _collectingSince = value; }
            }

            public bool IsModified
            {
                get { return _isModified; }
                set { _isModified = value; }
            }

            public string PlanFile
            {
                get { return _planFile; }
                internal set { _planFile = value; }
            }


            /// <summary>
            /// Replaces the aggregators with new ones and restarts the 24-hour window from now. It
            /// sets IsModified so the next SavePlanStatistic writes the emptied state over the old
            /// file.
            /// </summary>
            internal void Reset()
            {
                _durations = new CounterAggregator<AverageDurationCounter, TimeSpan>();
                _flags = new FlagsAggregator();
                _collectingSince = DateTime.UtcNow;
                IsModified = true;
            }

        }

        private readonly IUsageStatisticSender _sender;
        private readonly SCMLib.ConfigurationManagement.ConfigurationManager _configMgr;
        private readonly string _omitsBaseFolderForLocalDomain;
        private readonly string _backupOmitsFolder;
        private bool _isGatheringEnabled;

        /// <summary>
        /// Keyed by plan id. Entries are added only by CreatePlan and removed only by RemovePlan.
        /// </summary>
        private Dictionary<string, PlanStatistic> _plans = new Dictionary<string, PlanStatistic>();
        /// <summary>
        /// DateTime.MinValue means no delayed send is pending. Any other value makes Refresh do
        /// nothing until that UTC time passes, and then forces one send.
        /// </summary>
        private DateTime _enablingStatisticForceTimeout = DateTime.MinValue;
        /// <summary>
        /// Starting at MinValue makes the first enabled Refresh send omits data, because MinValue
        /// is earlier than any "now minus 24 hours" cutoff.
        /// </summary>
        private DateTime _omitsFoldersDataSendingRequestTime = DateTime.MinValue;

        public UsageStatisticUpdater(IUsageStatisticSender sender, ConfigurationManagement.ConfigurationManager configurationManager, string omitsFolderPath, string backupFolderPath)
        {
            _sender = sender;
            _configMgr = configurationManager;
            _omitsBaseFolderForLocalDomain = omitsFolderPath;
            _backupOmitsFolder = backupFolderPath;

            if (_configMgr != null)
            {
                const string managerSettingName = "GlobalSettings/StatisticSettings";
                // When the settings node does not exist, the null-conditional yields null and
                // gathering starts disabled.
                _isGatheringEnabled = _configMgr.ConfigurationServer.RetrieveByPathIfExists(managerSettingName)?.GetAttribute("UsageStatistic").GetBool() ?? false;
                // Later changes to the same settings path reach
                // configManager_OnStatisticSettingChanged, which can switch gathering on or off at
                // run time.
                _configMgr.AddExternalSettingsHandler(managerSettingName, configManager_OnStatisticSettingChanged, false);
            }
        }

        /// <summary>
        /// A single static serializer is shared by all instances. It both reads plan files in
        /// CreatePlan and writes them in SavePlanStatistic.
        /// </summary>
        private static DataContractJsonSerializer _serializer = new DataContractJsonSerializer(typeof(PlanStatistic));

        internal DateTime EnablingStatisticForceTimeout { get => _enablingStatisticForceTimeout; set => _enablingStatisticForceTimeout = value; }

        /// <summary>
        /// Does nothing while gathering is disabled, so changed plans are not saved by this method
        /// then.
        /// </summary>
        public void Refresh(bool forceSending)
        {
            if (!_isGatheringEnabled) return;

            // While a delay is pending, calls before its time return without sending or saving.
            // The first call after it passes clears the delay and sends every plan and the omits
            // data.
            if (_enablingStatisticForceTimeout != DateTime.MinValue)
            {
                if (_enablingStatisticForceTimeout < DateTime.UtcNow)
                {
                    forceSending = true;
                    _enablingStatisticForceTimeout = DateTime.MinValue;
                }
                else
                {
                    return;
                }
            }

            // Example: a plan with CollectingSince at 10:00 yesterday, refreshed at 11:00 today,
            // falls before the cutoff of 11:00 yesterday, so it is sent.
            var everydayRefreshTime = DateTime.UtcNow.AddHours(-24);

            foreach (var item in _plans)
            {
                if (forceSending || item.Value.CollectingSince < everydayRefreshTime)
                {
                    // Order matters. SendPlanStatistic resets the plan on success, which marks it
                    // modified, so the following save writes the emptied state and clears the
                    // flag. The check below then only saves again if that save failed.
                    SendPlanStatistic(item.Key);
                    SavePlanStatistic(item.Key);
                }
                // Plans not yet due for sending still have new aggregated data written to disk.
                if (item.Value.IsModified)
                {
                    SavePlanStatistic(item.Key);
                }
            }

            // Omits data uses the same 24-hour cadence. The timestamp is updated even when that
            // method logged a failure, because it catches its own exceptions.
            if (forceSending || _omitsFoldersDataSendingRequestTime < everydayRefreshTime)
            {
                ProceedOmitsFoldersStatistics();
                _omitsFoldersDataSendingRequestTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Calling this again with an id that is already known has no effect; the existing entry
        /// and its data are kept.
        /// </summary>
        public void CreatePlan(string planId, string planFolder)
        {
            if (!_plans.ContainsKey(planId))
            {
                string savedDataPath = Funcs.Combine(planFolder, "UsageStatistics.json");
                if (File.Exists(savedDataPath))
                {
                    try
                    {
                        using (FileStream fs = new FileStream(savedDataPath, FileMode.Open))
                        {
                            // If the file holds something other than a PlanStatistic, no entry is
                            // added. Later updates and refreshes for this id are then ignored.
                            var plan = _serializer.ReadObject(fs) as PlanStatistic;
                            if (plan != null)
                            {
                                plan.PlanFile = savedDataPath;
                                _plans.Add(planId, plan);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(Tracer.Level.Level50, String.Format("Cannot restore state for UsageStatistics from {0} : {1} ", savedDataPath, ex));
                        // When the saved file cannot be read, the plan starts empty with the same
                        // path. The next successful save overwrites the unreadable file.
                        _plans.Add(planId, new PlanStatistic { PlanFile = savedDataPath });
                    }
                }
                else
                {
                    _plans.Add(planId, new PlanStatistic { PlanFile = savedDataPath });
                }
            }
        }

        /// <summary>
        /// Deletes the saved file before removing the entry. If the delete throws, the entry stays
        /// in _plans and the error is only traced.
        /// </summary>
        public void RemovePlan(string planId)
        {
            try
            {
                PlanStatistic plan;
                if (_plans.TryGetValue(planId, out plan))
                {
                    if (File.Exists(plan.PlanFile))
                    {
                        File.Delete(plan.PlanFile);
                    }
                    _plans.Remove(planId);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, String.Format("Cannot remove statistic for plan {0}: {1} ", planId, ex));
            }
        }

        /// <summary>
        /// Ignored when gathering is off or the plan id has not been registered with CreatePlan.
        /// The lock is the same one taken by save and send, so aggregation cannot interleave with
        /// serialization or Reset.
        /// </summary>
        public void UpdateDurationCounter(string planId, string counterName, TimeSpan duration)
        {
            if (!_isGatheringEnabled)
            {
                return;
            }
            PlanStatistic plane;
            if (_plans.TryGetValue(planId, out plane))
            {
                lock (plane)
                {
                    plane.Durations.Aggregate(counterName, duration);
                    plane.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Adds the flag list under the server name. It follows the same enabled check, plan lookup
        /// and locking rules as UpdateDurationCounter.
        /// </summary>
        public void UpdateFlagCounter(string planId, string serverName, List<string> flags)
        {
            if (!_isGatheringEnabled)
            {
                return;
            }
            PlanStatistic plane;
            if (_plans.TryGetValue(planId, out plane))
            {
                lock (plane)
                {
                    plane.Flags.Aggregate(serverName, flags);
                    plane.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Writes only when gathering is enabled, the plan is known and it has unsaved changes.
        /// FileMode.Create truncates any existing file.
        /// </summary>
        private void SavePlanStatistic(string planId)
        {
            PlanStatistic plan;
            if (_isGatheringEnabled && _plans.TryGetValue(planId, out plan) && plan.IsModified)
            {
                lock (plan)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(plan.PlanFile, FileMode.Create))
                        {
                            _serializer.WriteObject(fs, _plans[planId]);
                        }
                        // The flag is cleared only after a successful write. A failed save leaves
                        // it set, so the next Refresh tries again.
                        plan.IsModified = false;
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(Tracer.Level.Level50, String.Format("Cannot save state for UsageStatistics to {0} : {1} ", plan.PlanFile, ex));
                    }
                }
            }
        }

        /// <summary>
        /// Requires gathering to be enabled. Any exception from either send skips Reset, so the
        /// collected data stays for the next attempt.
        /// </summary>
        private void SendPlanStatistic(string planId)
        {
            PlanStatistic plan;

            if (_isGatheringEnabled && _plans.TryGetValue(planId, out plan))
            {
                lock (plan)
                {
                    try
                    {
                        // Duration frames are sent only when at least one counter exists.
                        if (plan.Durations.GetCounters().ToList().Any())
                        {
                            _sender.Send(UsageStatisticSender.FormatDataCollectionTimeStoreRequestFrames(Constants.DataCollectingSession, planId, plan.Durations.GetCounters()));
                        }

                        // Flag keys are split by the Constants.UsersPrefix prefix. Keys without it
                        // go into the "Flag" column and keys with it into the "Occurrence" column
                        // of one frame.
                        IEnumerable<KeyValuePair<string, int>> flagGroup = plan.Flags.GetCounters();
                        var collectionFlags = flagGroup
                            .Where(cl => !cl.Key.StartsWith(Constants.UsersPrefix))
                            .RecastToCounters().ToList();
                        var userFlags = flagGroup
                            .Where(cl => cl.Key.StartsWith(Constants.UsersPrefix))
                            .RecastToCounters().ToList();
                        if (collectionFlags.Any() || userFlags.Any())
                        {
                            CounterColumn[] flagsColumns = new[]
                            {
                                new CounterColumn() {Name ="Flag", Items = collectionFlags},
                                new CounterColumn() {Name ="Occurrence", Items = userFlags}
                            };
                            _sender.Send(new[] { UsageStatisticSender.FormatDataCollectorCountersStoreRequestFrame(Constants.DataCollectingFlagsPhases, planId, flagsColumns) });
                        }

                        // Reset is reached only after every needed send has returned.
                        plan.Reset();
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(Tracer.Level.Level50, String.Format("Statistic data has been sent but cannot cleanup state in {0} : {1} ", plan.PlanFile, ex));
                    }
                }
            }
        }

        private void ProceedOmitsFoldersStatistics()
        {
            try
            {
                // A new tracker is built on each run, over the executing assembly, the local omits
                // base folder and the backup folder.
                var imageFileChangesTracker =
                    new ResourceFilesChangesTracker(Assembly.GetExecutingAssembly(), NodeValues.OmitsFolderNameForImageFiles,
                        _omitsBaseFolderForLocalDomain, _backupOmitsFolder);
                var omitsAggregator = new OmitsResourceAgregator();
                // Each category gets its own line transform. The line is split on commas and the
                // listed field indexes are replaced by CRC values. Fields checked with
                // IsHashableOmitsField keep a "*" value as it is.
                AddOmitsCounters(omitsAggregator, imageFileChangesTracker, NodeValues.OmitsFolderNameForKnownFolders,
                    line =>
                    {
                        string[] fields = line.Split(',');
                        PrepareKnownFolderOmitsField(fields, 0, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 1, IsHashableOmitsField);
                        // Field 2 of known-folder lines is hashed with no check, so a "*" in that
                        // position is also replaced by its CRC.
                        PrepareKnownFolderOmitsField(fields, 2);
                        return string.Join(",", fields);
                    });

                AddOmitsCounters(omitsAggregator, imageFileChangesTracker, NodeValues.OmitsFolderNameForProcesses,
                    line =>
                    {
                        string[] fields = line.Split(',');
                        PrepareKnownFolderOmitsField(fields, 0, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 1, IsHashableOmitsField);
                        return string.Join(",", fields);
                    });

                AddOmitsCounters(omitsAggregator, imageFileChangesTracker, NodeValues.OmitsFolderNameForContentFiles,
                    line =>
                    {
                        string[] fields = line.Split(',');
                        PrepareKnownFolderOmitsField(fields, 0, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 1, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 4, IsHashableOmitsField);
                        return string.Join(",", fields);
                    });

                AddOmitsCounters(omitsAggregator, imageFileChangesTracker, NodeValues.OmitsFolderNameForAdditionalContentFiles,
                    line =>
                    {
                        string[] fields = line.Split(',');
                        PrepareKnownFolderOmitsField(fields, 0, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 1, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 4, IsHashableOmitsField);
                        return string.Join(",", fields);
                    });

                AddOmitsCounters(omitsAggregator, imageFileChangesTracker, NodeValues.OmitsFolderNameForFileServerSystemFiles,
                    line =>
                    {
                        string[] fields = line.Split(',');
                        PrepareKnownFolderOmitsField(fields, 0, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 1, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 2, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 4, IsHashableOmitsField);
                        return string.Join(",", fields);
                    });

                AddOmitsCounters(omitsAggregator, imageFileChangesTracker, NodeValues.OmitsFolderNameForAdditionalFileServerSystemFiles,
                    line =>
                    {
                        string[] fields = line.Split(',');
                        PrepareKnownFolderOmitsField(fields, 0, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 1, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 2, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 4, IsHashableOmitsField);
                        return string.Join(",", fields);
                    });

                AddOmitsCounters(omitsAggregator, imageFileChangesTracker, NodeValues.OmitsFolderNameForExchangeSystemArea,
                    line =>
                    {
                        string[] fields = line.Split(',');
                        PrepareKnownFolderOmitsField(fields, 0, IsHashableOmitsField);
                        PrepareKnownFolderOmitsField(fields, 1, IsHashableOmitsField);
                        return string.Join(",", fields);
                    });

                // All categories are aggregated first and then handed to the sender in one call.
                // An exception in any category stops the whole batch, and that failure is only
                // traced.
                _sender.Send(omitsAggregator.GetCounters().SelectMany(FormatOmitsCounterValue));
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, String.Format("Cannot update statistic for omits folders: {0}", ex));
            }
        }

        /// <summary>
        /// Lines starting with "#" are skipped, and this check uses the raw line before any
        /// transform. With a transform, a new LineChange is built with the same change kind and the
        /// rewritten line.
        /// </summary>
        private void AddOmitsCounters(OmitsResourceAgregator omitsAggregator, ResourceFilesChangesTracker tracker, string category,
            Func<string, string> omitLinePrepareEvent)
        {
            foreach (var changeRecord in tracker.GetChanges(category))
            {
                if (changeRecord.Line.StartsWith("#")) //--- skip commented line
                    continue;
                omitsAggregator.Aggregate(category, omitLinePrepareEvent != null
                    ? new ResourceFilesChangesTracker.LineChange(changeRecord.Change, omitLinePrepareEvent(changeRecord.Line))
                    : changeRecord);
            }
        }

        /// <summary>
        /// Returns true for null, because null?.Trim() is null and therefore not equal to "*".
        /// </summary>
        private static bool IsHashableOmitsField(string field)
        {
            return field?.Trim() != "*";
        }

        /// <summary>
        /// An index past the end of the array is ignored, so short lines keep their fields.
        /// Example: three fields and fieldNumber 4 returns without any change.
        /// </summary>
        private static void PrepareKnownFolderOmitsField(string[] fields, int fieldNumber, Func<string, bool> needSkipEventArg = null)
        {
            if (fields.Length <= fieldNumber || needSkipEventArg != null && !needSkipEventArg(fields[fieldNumber]))
                return;
            fields[fieldNumber] = ResourceFilesChangesTracker.CalculateCRC(fields[fieldNumber]).ToString();
        }

        /// <summary>
        /// Acts only for the statistics settings path and only when the UsageStatistic value
        /// actually changes.
        /// </summary>
        private void configManager_OnStatisticSettingChanged(IACNode value)
        {
            if (value?.Name == "GlobalSettings/StatisticSettings")
            {
                bool isGatheringEnabled = value.GetAttribute("UsageStatistic").GetBool();

                if (_isGatheringEnabled != isGatheringEnabled)
                {
                    // When switching off, any pending delayed send is cancelled first. Plans are
                    // then saved while the flag is still true, because SavePlanStatistic checks
                    // it. Only after that is gathering turned off.
                    if (_isGatheringEnabled)
                    {
                        //--- Disable statistic gathering
                        _enablingStatisticForceTimeout = DateTime.MinValue;
                        //--- Save all collected statistics
                        foreach (var item in _plans)
                        {
                            SavePlanStatistic(item.Key);
                        }
                        _isGatheringEnabled = isGatheringEnabled;
                    }
                    else
                    {
                        //--- Enable statistic gathering 
                        _isGatheringEnabled = isGatheringEnabled;
                        // When switching on, the first send waits one minute. Refresh returns
                        // early until then and then forces one send.
                        _enablingStatisticForceTimeout = DateTime.UtcNow.AddMinutes(1);
                    }
                }
            }
        }

        #region Counters Format Helper Methods

        /// <summary>
        /// Each group key is used as the folder value. Each item's key is used as the hash, and its
        /// value must be a string array of file entries. Example: group "X" with item "123" holding
        /// ["a","b"] yields two frames, one for each file.
        /// </summary>
        private static IEnumerable<IACNode> FormatOmitsCounterValue(KeyValuePair<string, CounterColumn> groupedCounters)
        {
            foreach (KeyValuePair<string, object> resourceCounters in groupedCounters.Value.Items)
            {
                foreach (var file in (string[])resourceCounters.Value)
                {
                    var parameters = new[]
                    {
                        new KeyValuePair<string, string>(NodeParams.Hash, resourceCounters.Key),
                        new KeyValuePair<string, string>("File", file),
                        new KeyValuePair<string, string>(NodeParams.Folder, groupedCounters.Key)
                    };
                    yield return UsageStatisticSender.FormatStoreRequestFrame(NodeValues.UpdateOmitsFolderCounter, Constants.DataCollectingSession, null, parameters);
                }
            }
        }

        #endregion

    }
}
