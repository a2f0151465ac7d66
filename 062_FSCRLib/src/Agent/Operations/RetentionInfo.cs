/*
 * Serializable pair of a storage id and a retention period in minutes, kept as plain get/set
 * properties with no checks on the values.
 */
using System;
using System.Xml.Serialization;

namespace FSCRLib.Agent.Operations
{
    [Serializable()]
    class RetentionInfo
    {
        Guid storageId;
        int retentionMinutes;

        public Guid StorageId
        {
            get { return this.storageId; }
            set { this.storageId = value; }
        }

        public int RetentionMinutes
        {
            get { return this.retentionMinutes; }
            set { this.retentionMinutes = value; }
        }
    }
}
