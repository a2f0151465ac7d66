using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Xml.Serialization;
using DriverFilter.CommonTypes;
using DriverFilter.SerializableStructures;

namespace DriverFilter
{
    /// <summary>
    /// Reads and writes a FilterConfiguration as XML through its serializable twin. Both methods
    /// return null on success and the error text on failure.
    /// </summary>
    internal static class ConfigSerializer
    {
        internal static string SerializeConfig(out string text, FilterConfiguration configuration)
        {
            text = null;
            try
            {
                var serializable = new SerializableFilterConfiguration
                {
                    AuditPath = configuration.AuditPath,
                    AuditFileSize = configuration.AuditFileSize,
                    AuditBufferSize = configuration.AuditBufferSize,
                    WritePartialRecords = configuration.WritePartialRecords,
                    MessagesQueueSize = configuration.MessagesQueueSize,
                    MessagesKernelModeQueueSize = configuration.MessagesKernelModeQueueSize,
                    UsersCacheSize = configuration.UsersCacheSize,
                    UsersCacheUpdateInterval = configuration.UsersCacheUpdateInterval,
                    ProcessesCacheSize = configuration.ProcessesCacheSize,
                    ProcessesCacheUpdateInterval = configuration.ProcessesCacheUpdateInterval,
                    VolumesCacheUpdateInterval = configuration.VolumesCacheUpdateInterval,
                    ErrorLog = configuration.ErrorLog,
                    ErrorLogSize = configuration.ErrorLogSize,
                    ErrorLogBackupsCount = configuration.ErrorLogBackupsCount,
                    KernelErrorLog = configuration.KernelErrorLog,
                    DiagnosticInfo = configuration.DiagnosticInfo,
                    SkipReadWriteCalculating = configuration.SkipReadWriteCalculating,
                    SkipResolvingUserNames = configuration.SkipResolvingUserNames,
                    FilterInheritedPermissions = configuration.FilterInheritedPermissions
                };

                if (configuration.FilterEntries != null)
                {
                    serializable.FilterEntries = new List<SerializableFilterEntry>();
                    foreach (FilterEntry entry in configuration.FilterEntries)
                        serializable.FilterEntries.Add(ToSerializable(entry));
                }

                using (var writer = new StringWriter())
                {
                    new XmlSerializer(typeof(SerializableFilterConfiguration)).Serialize(writer, serializable);
                    text = writer.ToString();
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        internal static string DeserializeConfig(out FilterConfiguration configuration, string text)
        {
            configuration = new FilterConfiguration();
            try
            {
                SerializableFilterConfiguration serializable;
                using (var reader = new StringReader(text))
                    serializable = (SerializableFilterConfiguration)new XmlSerializer(typeof(SerializableFilterConfiguration)).Deserialize(reader);

                configuration.AuditPath = serializable.AuditPath;
                configuration.AuditFileSize = serializable.AuditFileSize;
                configuration.AuditBufferSize = serializable.AuditBufferSize;
                configuration.WritePartialRecords = serializable.WritePartialRecords;
                configuration.MessagesQueueSize = serializable.MessagesQueueSize;
                configuration.MessagesKernelModeQueueSize = serializable.MessagesKernelModeQueueSize;
                configuration.UsersCacheSize = serializable.UsersCacheSize;
                configuration.UsersCacheUpdateInterval = serializable.UsersCacheUpdateInterval;
                configuration.ProcessesCacheSize = serializable.ProcessesCacheSize;
                configuration.ProcessesCacheUpdateInterval = serializable.ProcessesCacheUpdateInterval;
                configuration.VolumesCacheUpdateInterval = serializable.VolumesCacheUpdateInterval;
                configuration.ErrorLog = serializable.ErrorLog;
                configuration.ErrorLogSize = serializable.ErrorLogSize;
                configuration.ErrorLogBackupsCount = serializable.ErrorLogBackupsCount;
                configuration.KernelErrorLog = serializable.KernelErrorLog;
                configuration.DiagnosticInfo = serializable.DiagnosticInfo;
                configuration.SkipReadWriteCalculating = serializable.SkipReadWriteCalculating;
                configuration.SkipResolvingUserNames = serializable.SkipResolvingUserNames;
                configuration.FilterInheritedPermissions = serializable.FilterInheritedPermissions;

                if (serializable.FilterEntries != null)
                {
                    var entries = new List<FilterEntry>();
                    foreach (SerializableFilterEntry entry in serializable.FilterEntries)
                        entries.Add(FromSerializable(entry));
                    configuration.FilterEntries = entries;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.InnerException != null ? ex.Message + " " + ex.InnerException.Message : ex.Message;
            }
        }

        private static SerializableFilterEntry ToSerializable(FilterEntry entry)
        {
            var result = new SerializableFilterEntry
            {
                DeviceTypes = ToList(entry.DeviceTypes),
                DeviceTypesExclusive = entry.DeviceTypesExclusive,
                Events = ToList(entry.Events),
                EventsExclusive = entry.EventsExclusive,
                Masks = ToList(entry.Masks),
                MasksExclusive = entry.MasksExclusive,
                UsersExclusive = entry.UsersExclusive,
                UserNames = ToList(entry.UserNames),
                UserNamesExclusive = entry.UserNamesExclusive,
                ProcessNames = ToList(entry.ProcessNames),
                ProcessNamesExclusive = entry.ProcessNamesExclusive,
                ImagePaths = ToList(entry.ImagePaths),
                ImagePathsExclusive = entry.ImagePathsExclusive,
                Actions = ToList(entry.Actions),
                AccessMaskFiltersExclusive = entry.AccessMaskFiltersExclusive,
                Volumes = ToList(entry.Volumes)
            };

            if (entry.Users != null)
            {
                result.Users = new List<string>();
                foreach (SecurityIdentifier sid in entry.Users)
                    result.Users.Add(sid.Value);
            }

            if (entry.AccessMaskFilters != null)
            {
                result.AccessMaskFilters = new List<SerializableAccessMaskFilter>();
                foreach (AccessMaskFilter filter in entry.AccessMaskFilters)
                    result.AccessMaskFilters.Add(new SerializableAccessMaskFilter { Mask = (int)filter.Mask, Condition = filter.Condition });
            }
            return result;
        }

        private static FilterEntry FromSerializable(SerializableFilterEntry entry)
        {
            var result = new FilterEntry
            {
                DeviceTypes = entry.DeviceTypes,
                DeviceTypesExclusive = entry.DeviceTypesExclusive,
                Events = entry.Events,
                EventsExclusive = entry.EventsExclusive,
                Masks = entry.Masks,
                MasksExclusive = entry.MasksExclusive,
                UsersExclusive = entry.UsersExclusive,
                UserNames = entry.UserNames,
                UserNamesExclusive = entry.UserNamesExclusive,
                ProcessNames = entry.ProcessNames,
                ProcessNamesExclusive = entry.ProcessNamesExclusive,
                ImagePaths = entry.ImagePaths,
                ImagePathsExclusive = entry.ImagePathsExclusive,
                Actions = entry.Actions,
                AccessMaskFiltersExclusive = entry.AccessMaskFiltersExclusive,
                Volumes = entry.Volumes
            };

            if (entry.Users != null)
            {
                var users = new List<SecurityIdentifier>();
                foreach (string sid in entry.Users)
                    users.Add(new SecurityIdentifier(sid));
                result.Users = users;
            }

            if (entry.AccessMaskFilters != null)
            {
                var filters = new List<AccessMaskFilter>();
                foreach (SerializableAccessMaskFilter filter in entry.AccessMaskFilters)
                    filters.Add(new AccessMaskFilter { Mask = (AccessMask)filter.Mask, Condition = filter.Condition });
                result.AccessMaskFilters = filters;
            }
            return result;
        }

        private static List<T> ToList<T>(ICollection<T> items)
        {
            return items == null ? null : new List<T>(items);
        }
    }
}
