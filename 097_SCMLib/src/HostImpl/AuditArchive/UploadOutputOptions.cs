/*
 * Holds serializable settings for upload batch size and busy retries; each property starts with a
 * default that deserialized values can replace.
 */
using System;
using System.Xml.Serialization;

namespace SCMLib.HostImpl.AuditArchive
{
    [Serializable]
    public class UploadOutputOptions
    {
        public int BulkSize { get; set; } = 500;

        public int RetryOnBusyMaxCount { get; set; } = 5;

        public int RetryOnBusyDelayMs { get; set; } = 1000;

        public int RetryOnBusyMultiplier { get; set; } = 5;
    }
}
