using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SQLA.Common.Services.Interfaces
{
    /// <summary>
    /// A server handed to data classification, with the databases found on it.
    /// </summary>
    [DataContract]
    public class ServerInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<string> Databases { get; set; } = new List<string>();
    }

    public enum Severity
    {
        Warning,
        Error
    }

    /// <summary>
    /// A problem data classification reports for a managed object, for one server or (Server null)
    /// for all.
    /// </summary>
    [DataContract]
    public class StatusInfo
    {
        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public Severity Severity { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    [DataContract]
    public class DataClassificationConfiguration
    {
        [DataMember]
        public bool UseRestApi { get; set; }

        [DataMember]
        public RestApiDcReceiverSettings RestApiDcReceiverSettings { get; set; }

        [DataMember]
        public ClassificationPatchSettings ClassificationPatchSettings { get; set; }

        [DataMember]
        public DcReceiverSettings DcReceiverSettings { get; set; }
    }

    [DataContract]
    public class RestApiDcReceiverSettings
    {
        [DataMember] public string ServerUrl { get; set; }
        [DataMember] public string Account { get; set; }
        [DataMember] public string Domain { get; set; }
        [DataMember] public string Password { get; set; }
    }

    [DataContract]
    public class ClassificationPatchSettings
    {
        [DataMember] public TimeSpan BatchTimeout { get; set; }
        [DataMember] public TimeSpan RetryTimeout { get; set; }
        [DataMember] public TimeSpan TotalTimeout { get; set; }
    }

    [DataContract]
    public class DcReceiverSettings
    {
        [DataMember] public int? DocumentStoreBatchSize { get; set; }
        [DataMember] public int? DocumentRemoveBatchSize { get; set; }
        [DataMember] public int? DocumentSearchBatchSize { get; set; }
        [DataMember] public double? VacuumRatio { get; set; }
        [DataMember] public TimeSpan? EmptySourceReadInterval { get; set; }
        [DataMember] public TimeSpan? SourceListUpdateInterval { get; set; }
        [DataMember] public TimeSpan? OldDataRetention { get; set; }
        [DataMember] public TimeSpan? OldDataDeleteInterval { get; set; }
        [DataMember] public int? DocumentReadPageSize { get; set; }
        [DataMember] public bool? DbExclusiveLock { get; set; }
        [DataMember] public int? DocumentNameIdSource { get; set; }
        [DataMember] public double? ConsumeStrategyFactor { get; set; }
        [DataMember] public int? ConsumeStatsConcurrency { get; set; }
    }
}
