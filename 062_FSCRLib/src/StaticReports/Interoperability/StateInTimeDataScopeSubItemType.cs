/*
 * Record of one state-in-time data scope sub-item whose fields are marked with TranslateMember,
 * SharedFolders in multivalue mode.
 */
using System;
using System.Collections.Generic;

using FSCRLib.ConfServer;
using FSCRLib.Streams.Util;

namespace FSCRLib.StaticReports.Interoperability
{
    internal class StateInTimeDataScopeSubItemType
    {
        [TranslateMember]
        internal string ServerName;

        [TranslateMember(CollectionsStMode = TranslateMember.CollectionsStoreMode.Multivalue)]
        internal List<string> SharedFolders;

        /// <summary>
        /// Not marked for translation; it converts to and from SnapshotTimestamp as a UTC Windows
        /// file time, so only the timestamp field holds the value.
        /// </summary>
        internal DateTime SnapshotTime
        {
            get { return DateTime.FromFileTimeUtc((long)SnapshotTimestamp); }
            set { SnapshotTimestamp = (ulong)value.ToFileTimeUtc(); }
        }

        [TranslateMember]
        internal ulong SnapshotTimestamp;

        [TranslateMember]
        internal string WorkingDirectory;

        [TranslateMember]
        internal int ItemType;

        [TranslateMember]
        internal string ItemName;
    }
}
