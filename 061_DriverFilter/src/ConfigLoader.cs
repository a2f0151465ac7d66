/*
 * Applies a new FilterConfiguration in one pass. Each filter entry becomes a FilterRegistry rule,
 * and the volumes and event ids named by the entries are gathered along the way. Global audit,
 * log, cache and driver settings are then pushed to their static owners. The collected event ids
 * go to DriverConfigurator before SendConfiguration, and the collected volumes decide which ports
 * PortRegistry keeps registered, with NameCache cleared last. An exception anywhere in the second
 * block stops the remaining steps and is only logged, so settings applied before it stay in
 * effect.
 */
using System;
using System.Collections.Generic;
using DriverFilter.CommonTypes;
using System.Security.Principal;

/// <summary>
/// Holds no state of its own; Set writes into static components such as FilterRegistry, Logger,
/// DriverConfigurator and PortRegistry.
/// </summary>
static class ConfigLoader
{
    /// <summary>
    /// Update Service and driver configuration.
    /// </summary>
    /// <param name="config">Conbfiguration to apply</param>
    internal static void Set(FilterConfiguration config)
    {
        // The serialized configuration is only written to the service log, and any failure here is
        // swallowed so that logging can never keep the configuration from being applied.
        try
        {
            string configString;
            DriverFilter.ConfigSerializer.SerializeConfig(out configString, config);
            Logger.Write("log_FilterConfigurationTransitionTypeNull", StringDecoder.ResolveString(-1547224622) + configString);
        }
        catch { }

        try
        {
            // Turns true once any rule with actions lists no volumes; collection then stops, and
            // every port is registered at the end instead of the listed ones.
            bool wildcardVolumesNameInFilter = false;
            // Lower-cased, de-duplicated volume names from all rules, used later both to register
            // ports and to unregister ports that no rule names.
            List<string> volumesInFilters = new List<string>();
            // Set when any rule with actions has a null event list; null is then passed to
            // SetEventIds instead of eventsForHooking.
            bool wildcardEventsForHooking = false;
            List<EventId> eventsForHooking = new List<EventId>();

            #region read filtering rules settings

            // Only a non-empty entry list clears and rebuilds the rules. With a null or empty list
            // the rules already in FilterRegistry stay, yet no volumes are collected, so the
            // volume step below unregisters every registered port.
            if (config.FilterEntries != null && config.FilterEntries.Count > 0)
            {
                FilterRegistry.ClearFilters();
                foreach (FilterEntry filterEntry in config.FilterEntries)
                {
                    // Entries without actions are logged and skipped before they can add volumes,
                    // events or the event wildcard.
                    if (filterEntry.Actions == null || filterEntry.Actions.Count == 0)
                    {
                        Logger.Write("log_FilterConfigurationTransitionTypeNull", "log_FilterConfigurationTransitionTypeNullRule");
                        continue;
                    }

                    // collecting all volumes
                    if (!wildcardVolumesNameInFilter)
                    {
                        // A null or empty volume list means the rule covers all volumes, so no
                        // name from this or any later rule is collected.
                        if (filterEntry.Volumes == null || filterEntry.Volumes.Count == 0)  // need to get information about all volumes
                            wildcardVolumesNameInFilter = true;
                        else
                            foreach (string volName in filterEntry.Volumes)
                            {
                                if (!string.IsNullOrEmpty(volName))
                                {
                                    // Lower-casing makes names that differ only in case count
                                    // once, e.g. "Vol1" and "vol1".
                                    string fName = volName.ToLowerInvariant();
                                    if (!volumesInFilters.Contains(fName))
                                        volumesInFilters.Add(fName);
                                }
                            }
                    }

                    // send filter
                    FilterMatcher.FilterCriteria filterInformation = new FilterMatcher.FilterCriteria();

                    // Starts true and is cleared by each criterion present. A rule is registered
                    // only if at least one criterion list is non-null, so an entry with actions
                    // but no criteria adds nothing, while an empty but non-null list still counts
                    // as a criterion.
                    bool allConditionsFulfilled = true;

                    if (filterEntry.AccessMaskFilters != null) // CREATE DISPOSITION, Access Mask
                    {
                        filterInformation.AccessMasks = new List<AccessMaskFilter>();
                        // Each criterion copies the entry's list and carries the entry's Exclusive
                        // flag over into the matching Excluded field.
                        filterInformation.AccessMasksExcluded = filterEntry.AccessMaskFiltersExclusive;
                        filterInformation.AccessMasks.AddRange(filterEntry.AccessMaskFilters);
                        allConditionsFulfilled = false;
                    }

                    if (filterEntry.DeviceTypes != null) // DeviceType
                    {
                        filterInformation.DeviceTypes = new List<DriverFilter.CommonTypes.DeviceType>();
                        filterInformation.DeviceTypesExcluded = filterEntry.DeviceTypesExclusive;
                        filterInformation.DeviceTypes.AddRange(filterEntry.DeviceTypes);
                        allConditionsFulfilled = false;
                    }

                    if (filterEntry.Events != null) // List of events to filter
                    {
                        filterInformation.EventIds = new List<EventId>();
                        filterInformation.EventIdsExcluded = filterEntry.EventsExclusive;
                        filterInformation.EventIds.AddRange(filterEntry.Events);

                        // Besides going into the rule, each event id joins the distinct set that
                        // is later passed to SetEventIds.
                        foreach (EventId eventInRule in filterEntry.Events)
                            if (!eventsForHooking.Contains(eventInRule))
                                eventsForHooking.Add(eventInRule);

                        allConditionsFulfilled = false;
                    }
                    else
                        wildcardEventsForHooking = true;

                    if (filterEntry.Masks != null) // File mask (can contain paths too)
                    {
                        filterInformation.PathPatterns = new List<string>();
                        filterInformation.PathPatternsExcluded = filterEntry.MasksExclusive;

                        foreach (string mask in filterEntry.Masks)
                        {
                            string m = mask;
                            // A mask made of a drive letter, a colon and a rest is rewritten to
                            // start with the device name QueryDeviceTarget returns for that drive.
                            // For example, "C:\logs\*.txt" splits into "C" and "\logs\*.txt", and
                            // the device name replaces "C:". Masks with more than one colon or a
                            // longer prefix are kept unchanged.
                            if (mask.Contains(":"))
                            {
                                string[] split = mask.Split(':');
                                if (split.Length == 2 && split[0].Length == 1)
                                {
                                    string deviceName = DeviceNameResolver.QueryDeviceTarget(split[0][0].ToString() + ":");
                                    if (!string.IsNullOrEmpty(deviceName))
                                        m = deviceName + split[1];
                                    else
                                    {
                                        // An unresolvable drive drops only this mask; the path
                                        // criterion still counts as set even if no mask remains.
                                        Logger.Write("log_FilterConfigurationTransitionTypeNull", "log_FilterConfigurationTransitionTypeNullMask" + mask);
                                        continue;
                                    }
                                }
                            }
                            filterInformation.PathPatterns.Add(m);
                        }
                        allConditionsFulfilled = false;
                    }

                    if (filterEntry.ProcessNames != null) // Process name
                    {
                        filterInformation.ProcessNames = new List<string>();
                        filterInformation.ProcessNamesExcluded = filterEntry.ProcessNamesExclusive;
                        filterInformation.ProcessNames.AddRange(filterEntry.ProcessNames);
                        allConditionsFulfilled = false;
                    }

                    if (filterEntry.ImagePaths != null) // Process path
                    {
                        filterInformation.ProcessPatterns = new List<string>();
                        filterInformation.ProcessPatternsExcluded = filterEntry.ImagePathsExclusive;
                        filterInformation.ProcessPatterns.AddRange(filterEntry.ImagePaths);
                        allConditionsFulfilled = false;
                    }

                    if (filterEntry.UserNames != null) // User name filter
                    {
                        filterInformation.ExactPaths = new List<string>();
                        filterInformation.ExactPathsExcluded = filterEntry.UserNamesExclusive;
                        filterInformation.ExactPaths.AddRange(filterEntry.UserNames);
                        allConditionsFulfilled = false;
                    }

                    if (filterEntry.Users != null) // User filter
                    {
                        filterInformation.SecurityIds = new List<SecurityIdentifier>();
                        filterInformation.SecurityIdsExcluded = filterEntry.UsersExclusive;
                        filterInformation.SecurityIds.AddRange(filterEntry.Users);
                        allConditionsFulfilled = false;
                    }

                    if (!allConditionsFulfilled)
                    {
                        FilterRegistry.FilterRule filter = new FilterRegistry.FilterRule(filterInformation);
                        // Every action of the entry is attached to the same rule before it is
                        // registered.
                        foreach (DriverFilter.CommonTypes.FilterType action in filterEntry.Actions)
                            filter.FilterTypes.Add(action);
                        FilterRegistry.AddFilter(filter);
                    }
                }
            }

            #endregion

            #region Read global settings

            // Audit
            Logger2.SetLogDirectory(config.AuditPath);                // audit storage path
            Logger2.SetMaxFileSize(config.AuditFileSize);             // audit storage file size
            Logger2.SetBufferFlushSize(config.AuditBufferSize);       // audit storage buffer size
            Logger2.SetEnabled(config.WritePartialRecords);           // write partial records setting changed

            // Volume cache 
            NameCache.SetMaxEntryAge(config.VolumesCacheUpdateInterval);

            //  Service log
            Logger.SetEnabled(config.ErrorLog);
            Logger.SetMaxLogSize(config.ErrorLogSize);
            Logger.SetBackupsCount(config.ErrorLogBackupsCount);

            // Kernel mode debug message log
            Logger.SetKernelLogEnabled(config.KernelErrorLog);

            // Diagnostic
            PortStatistics.SetEnabled(config.DiagnosticInfo);                  // Diagnostic info collection

            // User Name Cache
            AccountNameCache.SetMaxAccountEntries(config.UsersCacheSize);
            AccountNameCache.SetMaxAccountAgeTicks(config.UsersCacheUpdateInterval);

            // Process cache
            ProcessCache.SetMaxProcessEntries(config.ProcessesCacheSize);                        // processCache
            ProcessCache.SetMaxProcessAgeTicks(config.ProcessesCacheUpdateInterval);             // update process cache settings

            // Common parameters
            DriverConfigurator.SetTraceEnabled(config.FilterInheritedPermissions);                // inherit permissions
            DriverConfigurator.SetMessageBufferSize(config.MessagesKernelModeQueueSize);          // size of kernel mode message queue
            DriverConfigurator.SetReplyBufferSize(config.MessagesQueueSize);                      // size of user mode message queue
            DriverConfigurator.SetDisableCollection(config.SkipReadWriteCalculating);             // skip calculate read/write operations
            DriverConfigurator.SetProcessingEnabled(config.SkipResolvingUserNames);               // skip resolving user names

            // A null list is passed when any rule with actions lacked an event list; otherwise
            // only the distinct ids gathered from the rules are passed.
            DriverConfigurator.SetEventIds(wildcardEventsForHooking ? null : eventsForHooking);  // update driver hooking

            // Called after every DriverConfigurator setter, including the event ids above, and
            // before the port changes below.
            DriverConfigurator.SendConfiguration();

            // Volumes
            if (wildcardVolumesNameInFilter)
                PortRegistry.RegisterAllPorts();
            else
            {
                // Having no named volumes is only logged; the loop below then unregisters every
                // currently registered port.
                if (volumesInFilters == null || volumesInFilters.Count == 0)
                    Logger.Write("log_FilterConfigurationTransitionTypeNull", StringDecoder.ResolveString(-1547224495));

                foreach (string volName in volumesInFilters)
                    PortRegistry.RegisterPort(volName);

                // Ports left from an earlier configuration are removed when no rule names them.
                // Comparing lower-cased names matches the lower-cased list, and empty names are
                // skipped.
                foreach (string registeredName in PortRegistry.GetRegisteredPorts())
                {
                    if (!string.IsNullOrEmpty(registeredName))
                    {
                        string fName = registeredName.ToLowerInvariant();
                        if (!volumesInFilters.Contains(fName))
                            PortRegistry.UnregisterPort(fName);
                    }
                }
            }

            // Runs last, after the ports have been registered or unregistered.
            NameCache.ClearCache();
            #endregion
        }
        catch (Exception e)
        {
            // Reached on any failure in the steps above, which leaves the remaining steps undone.
            Logger.Write("log_FilterConfigurationTransitionTypeNull", StringDecoder.ResolveString(-1547225083) + e.ToString());
        }
    }
}
