/*
 * Keeps the driver state and filter configuration in serializable form, with conversion in both
 * directions. FSAuditDriverSettings stores a FilterConfigurationWrapper and exposes the driver's
 * FilterConfiguration only as a converted, XmlIgnore'd view. FilterConfigurationWrapper copies
 * each scalar setting and wraps every FilterEntry in a FilterEntryWrapper, which copies each list
 * and turns security identifiers into strings. The wrapper constructors read from the driver
 * types, and ConvertToFilterConfiguration and ConvertToFilterEntry build new driver objects from
 * the stored copies. Values are not checked; they pass through unchanged apart from the identifier
 * strings.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Principal;
using System.Xml.Serialization;
using DriverFilter.CommonTypes;
using FSCRLib.FSAgent.Driver;
using Ellavan.Common;

#endregion

namespace FSCRLib.Agent.Driver
{
    /// <summary>
    /// Has a public parameterless constructor and settable properties, the shape XmlSerializer
    /// needs to round-trip it.
    /// </summary>
    [Serializable]
    public class FSAuditDriverSettings
    {
        #region Fields

        /// <summary>
        /// Holds the default struct value until something is assigned, so its entry list starts as
        /// null.
        /// </summary>
        private FilterConfigurationWrapper filterConfigWrapper;
        /// <summary>
        /// A new settings object reports Stopped until DriverState is set.
        /// </summary>
        private DriverStateType driverState = DriverStateType.Stopped;

        #endregion

        #region Constructors and Destructors

        public FSAuditDriverSettings()
        {
        }

        #endregion

        #region Properties

        public DriverStateType DriverState
        {
            get
            {
                return driverState;
            }
            set
            {
                driverState = value;
            }
        }

        public FilterConfigurationWrapper FilterConfigWrapper
        {
            get
            {
                return filterConfigWrapper;
            }
            set
            {
                filterConfigWrapper = value;
            }
        }

        /// <summary>
        /// Each get builds a new FilterConfiguration, so changes to the returned object are lost
        /// unless it is assigned back through the setter, which replaces the whole wrapper. On a
        /// fresh settings object the get still works: the default wrapper's null entry list is
        /// skipped, giving no entries, a null AuditPath and zero numbers. XmlIgnore keeps the
        /// serializer on FilterConfigWrapper, so the configuration is not written twice.
        /// </summary>
        [XmlIgnore]
        public FilterConfiguration FilterConfig
        {

            get
            {
                return filterConfigWrapper.ConvertToFilterConfiguration();
            }
            set
            {
                filterConfigWrapper = new FilterConfigurationWrapper(value);
            }
        }

        #endregion
    }

    /// <summary>
    /// Copying this struct copies the scalar fields, but all copies share one filterEntries list,
    /// so an entry added through one copy shows up in the others.
    /// </summary>
    [Serializable]
    public struct FilterConfigurationWrapper
    {
        #region Fields

        /// <summary>
        /// Null only in a default instance; the constructor always assigns a new list.
        /// </summary>
        private ICollection<FilterEntryWrapper> filterEntries;
        private string auditPath;
        private bool skipResolvingUserNames;
        private bool errorLog;
        private bool kernelErrorLog;
        private int auditBufferSize;
        private int errorLogSize;
        private int errorLogBackupsCount;
        private bool writePartialRecords;
        private int usersCacheSize;
        private int processesCacheSize;
        private long usersCacheUpdateInterval;
        private long processesCacheUpdateInterval;
        private long volumesCacheUpdateInterval;
        private int auditFileSize;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Wraps each FilterEntry in order into a new list (a null source gives an empty list),
        /// then copies each scalar setting as is. The source object is not kept, so later changes
        /// to it do not reach the wrapper.
        /// </summary>
        public FilterConfigurationWrapper(FilterConfiguration filterConfig)
        {
            filterEntries = new List<FilterEntryWrapper>();

            if (filterConfig.FilterEntries != null)
            {
                foreach (FilterEntry filterEntry in filterConfig.FilterEntries)
                {
                    filterEntries.Add(new FilterEntryWrapper(filterEntry));
                }
            }

            auditPath = filterConfig.AuditPath;
            skipResolvingUserNames = filterConfig.SkipResolvingUserNames;
            errorLog = filterConfig.ErrorLog;
            kernelErrorLog = filterConfig.KernelErrorLog;
            auditBufferSize = filterConfig.AuditBufferSize;
            errorLogSize = filterConfig.ErrorLogSize;
            errorLogBackupsCount = filterConfig.ErrorLogBackupsCount;
            writePartialRecords = filterConfig.WritePartialRecords;
            usersCacheSize = filterConfig.UsersCacheSize;
            processesCacheSize = filterConfig.ProcessesCacheSize;
            usersCacheUpdateInterval = filterConfig.UsersCacheUpdateInterval;
            processesCacheUpdateInterval = filterConfig.ProcessesCacheUpdateInterval;
            volumesCacheUpdateInterval = filterConfig.VolumesCacheUpdateInterval;
            auditFileSize = filterConfig.AuditFileSize;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a new FilterConfiguration and clears whatever entries its constructor provides,
        /// so only the wrapped entries remain, converted back in stored order. A null entry list,
        /// as in a default wrapper, gives a configuration with no entries. Relies on a new
        /// FilterConfiguration having a non-null FilterEntries collection.
        /// </summary>
        public FilterConfiguration ConvertToFilterConfiguration()
        {
            FilterConfiguration fc = new FilterConfiguration();
            fc.FilterEntries.Clear();

            if (filterEntries != null)
            {
                foreach (FilterEntryWrapper entry in filterEntries)
                {
                    fc.FilterEntries.Add(entry.ConvertToFilterEntry());
                }
            }

            fc.AuditPath = auditPath;
            fc.SkipResolvingUserNames = skipResolvingUserNames;
            fc.ErrorLog = errorLog;
            fc.KernelErrorLog = kernelErrorLog;
            fc.AuditBufferSize = auditBufferSize;
            fc.ErrorLogSize = errorLogSize;
            fc.ErrorLogBackupsCount = errorLogBackupsCount;
            fc.WritePartialRecords = writePartialRecords;
            fc.UsersCacheSize = usersCacheSize;
            fc.ProcessesCacheSize = processesCacheSize;
            fc.UsersCacheUpdateInterval = usersCacheUpdateInterval;
            fc.ProcessesCacheUpdateInterval = processesCacheUpdateInterval;
            fc.VolumesCacheUpdateInterval = volumesCacheUpdateInterval;
            fc.AuditFileSize = auditFileSize;

            return fc;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get-only and returns the live list, so callers add or remove entries in place. There is
        /// no setter to replace the list.
        /// </summary>
        public ICollection<FilterEntryWrapper> FilterEntries
        {
            get
            {
                return filterEntries;
            }
        }

        /// <summary>
        /// This and the scalar properties below read and write their field with no checks. A value
        /// set here reaches the driver only through ConvertToFilterConfiguration.
        /// </summary>
        public string AuditPath
        {
            get
            {
                return auditPath;
            }
            set
            {
                auditPath = value;
            }
        }

        public bool SkipResolvingUserNames
        {
            get
            {
                return skipResolvingUserNames;
            }
            set
            {
                skipResolvingUserNames = value;
            }
        }

        public bool ErrorLog
        {
            get
            {
                return errorLog;
            }
            set
            {
                errorLog = value;
            }
        }

        public bool KernelErrorLog
        {
            get
            {
                return kernelErrorLog;
            }
            set
            {
                kernelErrorLog = value;
            }
        }

        public int AuditBufferSize
        {
            get
            {
                return auditBufferSize;
            }
            set
            {
                auditBufferSize = value;
            }
        }

        public int ErrorLogSize
        {
            get
            {
                return errorLogSize;
            }
            set
            {
                errorLogSize = value;
            }
        }

        public int ErrorLogBackupsCount
        {
            get
            {
                return errorLogBackupsCount;
            }
            set
            {
                errorLogBackupsCount = value;
            }
        }

        public bool WritePartialRecords
        {
            get
            {
                return writePartialRecords;
            }
            set
            {
                writePartialRecords = value;
            }
        }

        public int UsersCacheSize
        {
            get
            {
                return usersCacheSize;
            }
            set
            {
                usersCacheSize = value;
            }
        }

        public int ProcessesCacheSize
        {
            get
            {
                return processesCacheSize;
            }
            set
            {
                processesCacheSize = value;
            }
        }

        public long UsersCacheUpdateInterval
        {
            get
            {
                return usersCacheUpdateInterval;
            }
            set
            {
                usersCacheUpdateInterval = value;
            }
        }

        public long ProcessesCacheUpdateInterval
        {
            get
            {
                return processesCacheUpdateInterval;
            }
            set
            {
                processesCacheUpdateInterval = value;
            }
        }

        public long VolumesCacheUpdateInterval
        {
            get
            {
                return volumesCacheUpdateInterval;
            }
            set
            {
                volumesCacheUpdateInterval = value;
            }
        }

        public int AuditFileSize
        {
            get
            {
                return auditFileSize;
            }
            set
            {
                auditFileSize = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Stores seven criterion lists, each as its own List copy with an Exclusive flag, plus the
    /// actions list. Security identifiers are kept as strings so the struct holds only serializable
    /// values.
    /// </summary>
    [Serializable]
    public struct FilterEntryWrapper
    {
        #region Fields

        private ICollection<DeviceType> deviceTypes;
        private bool deviceTypesExclusive;
        private ICollection<EventId> events;
        private bool eventsExclusive;
        private ICollection<AccessMaskFilterWrapper> accessMaskFilters;
        private bool accessMaskFiltersExclusive;
        private ICollection<string> masks;
        private bool masksExclusive;
        /// <summary>
        /// Security identifiers are held in their standard S-1-... text form, as produced by
        /// SecurityIdentifier.ToString.
        /// </summary>
        private ICollection<string> users;
        private bool usersExclusive;
        private ICollection<string> userNames;
        private bool userNamesExclusive;
        private ICollection<string> processNames;
        private bool processNamesExclusive;
        /// <summary>
        /// The only list without a matching Exclusive flag.
        /// </summary>
        private ICollection<FilterType> actions;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Copies every source list into a new List so the wrapper never shares FilterEntry's
        /// collections, and a null list becomes empty. Access mask filters are wrapped one at a
        /// time, and each user identifier is converted to its string form.
        /// </summary>
        public FilterEntryWrapper(FilterEntry entry)
        {
            deviceTypes = entry.DeviceTypes != null ? new List<DeviceType>(entry.DeviceTypes) : new List<DeviceType>();
            deviceTypesExclusive = entry.DeviceTypesExclusive;
            events = entry.Events != null ? new List<EventId>(entry.Events) : new List<EventId>();
            eventsExclusive = entry.EventsExclusive;

            accessMaskFilters = new List<AccessMaskFilterWrapper>();
            if (entry.AccessMaskFilters != null)
            {
                foreach (AccessMaskFilter filter in entry.AccessMaskFilters)
                {
                    accessMaskFilters.Add(new AccessMaskFilterWrapper(filter));
                }
            }

            accessMaskFiltersExclusive = entry.AccessMaskFiltersExclusive;

            masks = entry.Masks != null ? new List<string>(entry.Masks) : new List<string>();
            masksExclusive = entry.MasksExclusive;

            users = new List<string>();
            if (entry.Users != null)
            {
                foreach (SecurityIdentifier user in entry.Users)
                {
                    users.Add(user.ToString());
                }
            }
            usersExclusive = entry.UsersExclusive;

            userNames = entry.UserNames != null ? new List<string>(entry.UserNames) : new List<string>();
            userNamesExclusive = entry.UserNamesExclusive;

            processNames = entry.ProcessNames != null ? new List<string>(entry.ProcessNames) : new List<string>();
            processNamesExclusive = entry.ProcessNamesExclusive;

            actions = entry.Actions != null ? new List<FilterType>(entry.Actions) : new List<FilterType>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills a new FilterEntry by clearing each of its collections before adding the stored
        /// items, so no default contents of the new entry remain. The lists are iterated without
        /// null checks, so every list must be non-null, as the constructor guarantees. A
        /// default(FilterEntryWrapper) throws NullReferenceException here.
        /// </summary>
        public FilterEntry ConvertToFilterEntry()
        {
            FilterEntry fe = new FilterEntry();

            fe.Actions.Clear();
            foreach (FilterType action in actions)
            {
                fe.Actions.Add(action);
            }

            fe.DeviceTypes.Clear();
            foreach (DeviceType deviceType in deviceTypes)
            {
                fe.DeviceTypes.Add(deviceType);
            }

            fe.DeviceTypesExclusive = deviceTypesExclusive;

            fe.Events.Clear();
            foreach (EventId eventId in events)
            {
                fe.Events.Add(eventId);
            }

            fe.EventsExclusive = eventsExclusive;

            fe.AccessMaskFilters.Clear();

            foreach (AccessMaskFilterWrapper filter in accessMaskFilters)
            {
                // Adds the AccessMaskFilter value held by each wrapper, in stored order.
                fe.AccessMaskFilters.Add(filter.AccessMaskFilter);
            }

            fe.AccessMaskFiltersExclusive = accessMaskFiltersExclusive;

            fe.Masks.Clear();
            foreach (string mask in masks)
            {
                fe.Masks.Add(mask);
            }

            fe.MasksExclusive = masksExclusive;

            fe.ProcessNames.Clear();
            foreach (string name in processNames)
            {
                fe.ProcessNames.Add(name);
            }

            fe.ProcessNamesExclusive = processNamesExclusive;

            fe.UserNames.Clear();
            foreach (string name in userNames)
            {
                fe.UserNames.Add(name);
            }

            fe.UserNamesExclusive = userNamesExclusive;

            fe.Users.Clear();
            foreach (string user in users)
            {
                // Parses each string back into a SecurityIdentifier. A string that is not a valid
                // SID makes the constructor throw ArgumentException, which stops the whole
                // conversion partway.
                fe.Users.Add(new SecurityIdentifier(user));
            }

            fe.UsersExclusive = usersExclusive;

            return fe;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This and the other collection properties are get-only and return the live lists, so
        /// changes made through them are what ConvertToFilterEntry later copies.
        /// </summary>
        public ICollection<DeviceType> DeviceTypes
        {
            get
            {
                return deviceTypes;
            }
        }

        /// <summary>
        /// The Exclusive flags are stored and converted back without interpretation.
        /// </summary>
        public bool DeviceTypesExclusive
        {
            get
            {
                return deviceTypesExclusive;
            }
            set
            {
                deviceTypesExclusive = value;
            }
        }

        public ICollection<EventId> Events
        {
            get
            {
                return events;
            }
        }

        public bool EventsExclusive
        {
            get
            {
                return eventsExclusive;
            }
            set
            {
                eventsExclusive = value;
            }
        }

        public ICollection<AccessMaskFilterWrapper> AccessMaskFilters
        {
            get
            {
                return accessMaskFilters;
            }
        }

        public bool AccessMaskFiltersExclusive
        {
            get
            {
                return accessMaskFiltersExclusive;
            }
            set
            {
                accessMaskFiltersExclusive = value;
            }
        }

        public ICollection<string> Masks
        {
            get
            {
                return masks;
            }
        }

        public bool MasksExclusive
        {
            get
            {
                return masksExclusive;
            }
            set
            {
                masksExclusive = value;
            }
        }

        public ICollection<string> Users
        {
            get
            {
                return users;
            }
        }

        public bool UsersExclusive
        {
            get
            {
                return usersExclusive;
            }
            set
            {
                usersExclusive = value;
            }
        }

        public ICollection<string> UserNames
        {
            get
            {
                return userNames;
            }
        }

        public bool UserNamesExclusive
        {
            get
            {
                return userNamesExclusive;
            }
            set
            {
                userNamesExclusive = value;
            }
        }

        public ICollection<string> ProcessNames
        {
            get
            {
                return processNames;
            }
        }

        public bool ProcessNamesExclusive
        {
            get
            {
                return processNamesExclusive;
            }
            set
            {
                processNamesExclusive = value;
            }
        }

        public ICollection<FilterType> Actions
        {
            get
            {
                return actions;
            }
        }

        #endregion
    }
}
