/*
 * Mirrors the CommonTypes configuration as Serializable structs, using List instead of
 * ICollection, strings for users instead of SecurityIdentifier, and int for masks. Fields that are
 * compile-error obsolete in the CommonTypes structs are ordinary fields here, so they can still be
 * stored and read.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using DriverFilter.CommonTypes;

namespace DriverFilter.SerializableStructures
{
    [Serializable]
    public struct SerializableAccessMaskFilter
    {
        public int Mask;
        public AccessMaskCondition Condition;
    }

    [Serializable]
    public struct SerializableFilterConfiguration
    {
        public string AuditPath;

        public int AuditFileSize;

        public int AuditBufferSize;

        public bool WritePartialRecords;

        public List<SerializableFilterEntry> FilterEntries;

        public int MessagesQueueSize;

        public int UsersCacheSize;

        public long UsersCacheUpdateInterval;

        public int ProcessesCacheSize;

        public long ProcessesCacheUpdateInterval;

        public long VolumesCacheUpdateInterval;
        public bool ErrorLog;
        public int ErrorLogSize;
        public int ErrorLogBackupsCount;
        public bool KernelErrorLog;
        /// <summary>
        /// This field sits in a different position than in FilterConfiguration, so the two structs'
        /// fields do not line up by position.
        /// </summary>
        public int MessagesKernelModeQueueSize;
        public bool DiagnosticInfo;
        public bool SkipReadWriteCalculating;
        public bool SkipResolvingUserNames;
        public bool FilterInheritedPermissions;

        public bool ConvertFileNames;

        public bool SkipBlocking;

        public bool ErrorLogKernelDiagnosticInfo;

        public int ErrorLogKernelDiagnosticInfoInterval;

        public bool DetailedDiagnosticInfoReport;

        public bool DetailedMessageReport;

        public bool IrpStatisticsReport;

        public bool AuditUserDomainProperty;

        public bool AuditSeconds1970Property;

        public bool BlockAllRead;

        public bool BlockAllWrite;

        public bool NoAudit;
    }

    [Serializable]
    public struct SerializableFilterEntry
    {
        public List<DeviceType> DeviceTypes;
        public bool DeviceTypesExclusive;

        public List<EventId> Events;
        public bool EventsExclusive;

        public List<string> Masks;
        public bool MasksExclusive;

        /// <summary>
        /// Holds each SID as a string where FilterEntry holds SecurityIdentifier objects.
        /// </summary>
        public List<string> Users;
        public bool UsersExclusive;

        public List<string> UserNames;

        public bool UserNamesExclusive;

        public List<string> ProcessNames;

        public bool ProcessNamesExclusive;

        public List<string> ImagePaths;

        public bool ImagePathsExclusive;

        public List<FilterType> Actions;

        public List<SerializableAccessMaskFilter> AccessMaskFilters;

        public bool AccessMaskFiltersExclusive;

        public List<string> Volumes;

        /// <summary>
        /// Not obsolete here, so a stored value has no usable counterpart in FilterEntry.
        /// </summary>
        public bool VolumesExclusive;

        /// <summary>
        /// Each item carries a condition, whereas FilterEntry.AccessMasks holds bare AccessMask
        /// values.
        /// </summary>
        public List<SerializableAccessMaskFilter> AccessMasks;

        public bool AccessMasksExclusive;
    }
}
