/*
 * Defines the data model for file-access filtering: enums for device kinds, event codes, entry
 * actions and access-mask conditions, and a FilterConfiguration struct that holds global settings
 * plus a collection of FilterEntry rules. All types are plain data with public fields and no
 * behavior. Members marked Obsolete with error set to true fail to compile wherever they are
 * referenced, so they stay declared but cannot be read or set.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace DriverFilter.CommonTypes
{
    [Serializable]
    public enum AccessMaskCondition
    {
        Equal = 0,

        NotEqual = 1,

        Contains = 2,

        NotContains = 3
    }

    /// <summary>
    /// Pairs a mask with the condition it is tested under; unlike the enums here it has no
    /// Serializable attribute.
    /// </summary>
    public struct AccessMaskFilter
    {
        public AccessMask Mask;
        public AccessMaskCondition Condition;
    }

    /// <summary>
    /// All is an ordinary value (5), not a combination of the other members, since the enum has no
    /// Flags attribute.
    /// </summary>
    [Serializable]
    public enum DeviceType
    {
        Local = 0,

        Removable = 1,

        Network = 2,

        Optical = 3,

        Unknown = 4,

        All = 5
    }

    /// <summary>
    /// Values are explicit and not in declaration order (DeleteDenied is 1214, Close is 1204), so
    /// reordering members changes no number; a new member needs an unused value, as 1215 and 1222
    /// to 1227 belong to obsolete members.
    /// </summary>
    [Serializable]
    public enum EventId
    {
        Ignore = 0,

        CreateIfNotExists = 1200,

        OpenExisting = 1201,

        CreateIfNotExistsDenied = 1202,

        OpenExistingDenied = 1203,

        DeleteDenied = 1214,

        Close = 1204,

        Delete = 1205,

        Rename = 1206,

        CreateLink = 1207,

        SetBasicInformation = 1208,

        SetSecurity = 1209,

        SetEA = 1210,

        QuerySecurity = 1211,

        QueryEA = 1212,

        QueryInformation = 1213,

        SetDispositionInformation = 1220,

        SetOtherInformation = 1221,

        ReadPassed = 1216,

        ReadBlocked = 1217,

        WritePassed = 1218,

        WriteBlocked = 1219,

        ReadWritePassed = 1224,

        ReadWriteBlocked = 1225,

        ProcessFileAccess = 1228,

        /// <summary>
        /// Referencing this member is a compile error, yet 1215 can still reach the enum through a
        /// cast.
        /// </summary>
        [Obsolete("Will be ignored. Just remove all references", true)]
        WriteDenied = 1215,

        [Obsolete("Will be ignored. Just remove all references", true)]
        OpenNotExisting = 1222,

        [Obsolete("Will be ignored. Just remove all references", true)]
        CreateExisting = 1223,

        [Obsolete("Will be ignored. Just remove all references", true)]
        InternalSkipNonRW = 1226,

        [Obsolete("Will be ignored. Just remove all references", true)]
        InternalSkipPreCreate = 1227,

        [Obsolete("Will be ignored. Just remove all references", true)]
        All = 665,

        [Obsolete("Will be ignored. Just remove all references", true)]
        Error = 666
    }

    /// <summary>
    /// Assigning this struct copies its fields, but the FilterEntries collection is shared by
    /// reference between copies; default leaves AuditPath and FilterEntries null and every number
    /// zero.
    /// </summary>
    public struct FilterConfiguration
    {
        public string AuditPath;

        public int AuditFileSize;

        public int AuditBufferSize;

        public bool WritePartialRecords;

        public ICollection<FilterEntry> FilterEntries;

        public int MessagesQueueSize;

        public int MessagesKernelModeQueueSize;

        public int UsersCacheSize;

        public long UsersCacheUpdateInterval;

        public int ProcessesCacheSize;

        public long ProcessesCacheUpdateInterval;

        public long VolumesCacheUpdateInterval;

        public bool ErrorLog;

        public int ErrorLogSize;

        public int ErrorLogBackupsCount;

        public bool KernelErrorLog;

        public bool DiagnosticInfo;

        public bool SkipReadWriteCalculating;

        public bool SkipResolvingUserNames;

        public bool FilterInheritedPermissions;

        /// <summary>
        /// Every field from here on is a compile-time error to reference, so none of them can be
        /// read or set.
        /// </summary>
        [Obsolete("Will be ignored. Just remove all references", true)]
        public bool ConvertFileNames;

        [Obsolete("Will be ignored. Just remove all references", true)]
        public bool ErrorLogKernelDiagnosticInfo;

        [Obsolete("Will be ignored. Just remove all references", true)]
        public int ErrorLogKernelDiagnosticInfoInterval;

        [Obsolete("Will be ignored. Just remove all references", true)]
        public bool DetailedDiagnosticInfoReport;

        [Obsolete("Will be ignored. Just remove all references", true)]
        public bool DetailedMessageReport;

        [Obsolete("Will be ignored. Just remove all references", true)]
        public bool IrpStatisticsReport;

        [Obsolete("Will be ignored. Just remove all references", true)]
        public bool SkipBlocking;

        [Obsolete("Will be removed", true)]
        public bool AuditUserDomainProperty;

        [Obsolete("Will be removed", true)]
        public bool AuditSeconds1970Property;

        [Obsolete("Will be removed", true)]
        public bool BlockAllRead;

        [Obsolete("Will be removed", true)]
        public bool BlockAllWrite;

        [Obsolete("Will be removed", true)]
        public bool NoAudit;
    }

    /// <summary>
    /// default(FilterEntry) leaves every collection null, which is distinct from an empty
    /// collection.
    /// </summary>
    public struct FilterEntry
    {
        public ICollection<DeviceType> DeviceTypes;
        public bool DeviceTypesExclusive;

        public ICollection<EventId> Events;
        public bool EventsExclusive;

        public ICollection<string> Masks;
        public bool MasksExclusive;

        public ICollection<SecurityIdentifier> Users;
        public bool UsersExclusive;

        public ICollection<string> UserNames;
        public bool UserNamesExclusive;

        public ICollection<string> ProcessNames;
        public bool ProcessNamesExclusive;

        public ICollection<string> ImagePaths;
        public bool ImagePathsExclusive;

        public ICollection<AccessMaskFilter> AccessMaskFilters;
        public bool AccessMaskFiltersExclusive;

        public ICollection<string> Volumes;
        /// <summary>
        /// With this flag unusable, Volumes and Actions are the only criteria without a usable
        /// Exclusive flag.
        /// </summary>
        [Obsolete("Not implemented", true)]
        public bool VolumesExclusive;

        public ICollection<FilterType> Actions;

        /// <summary>
        /// AccessMaskFilters attaches a condition to each mask; this field holds bare masks and
        /// cannot be referenced.
        /// </summary>
        [Obsolete("Will be ignored. Just remove all references", true)]
        public ICollection<AccessMask> AccessMasks;

        [Obsolete("Will be ignored. Just remove all references", true)]
        public bool AccessMasksExclusive;
    }

    [Serializable]
    public enum FilterType
    {
        Block = 0,

        SkipBlock = 1,

        Audit = 2,

        SkipAudit = 3,

        AuditPassed = 4,

        AuditBlocked = 5
    }

    [Serializable]
    public enum ProductType
    {
        FileServerChangeReporter = 0,

        UsbBlocker = 1
    }
}
