/*
 * Abstract, serializable base for recurrent task settings: the storage a task belongs to, the
 * stamps of its last change, update, start, end and completion, and its interval, time to live and
 * runtime limit. XmlInclude and KnownType register SystemAclTaskConfig, so XmlSerializer and
 * DataContractSerializer can handle that subclass through base-typed references.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FSCRLib.Agent.Version0
{
    [Serializable, XmlInclude(typeof(SystemAclTaskConfig)), KnownType(typeof(SystemAclTaskConfig))]
    public abstract class RecurrentTaskConfigBase
    {
        private Guid storageId;

        private DateTime lastChange;
        private DateTime lastUpdate;
        private DateTime lastStart;
        private DateTime lastEnd;
        private DateTime lastComplete;

        private int intervalSeconds;
        private int ttlMinutes;
        /// <summary>
        /// Defaults to UInt16.MaxValue, which is 65535 minutes, while every other field starts at
        /// its type default of zero or DateTime.MinValue.
        /// </summary>
        private int runtimeLimitMinutes = UInt16.MaxValue;

        /// <summary>
        /// A parameterless constructor lets serializers create derived instances.
        /// </summary>
        protected RecurrentTaskConfigBase()
        {
        }

        public Guid StorageId
        {
            get { return storageId; }
            set { storageId = value; }
        }

        public DateTime LastChange
        {
            get { return lastChange; }
            set { lastChange = value; }
        }

        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; }
        }

        public DateTime LastStart
        {
            get { return lastStart; }
            set { lastStart = value; }
        }

        public DateTime LastEnd
        {
            get { return lastEnd; }
            set { lastEnd = value; }
        }

        public DateTime LastComplete
        {
            get { return lastComplete; }
            set { lastComplete = value; }
        }

        public int IntervalSeconds
        {
            get { return intervalSeconds; }
            set { intervalSeconds = value; }
        }

        public int TtlMinutes
        {
            get { return ttlMinutes; }
            set { ttlMinutes = value; }
        }

        public int RuntimeLimitMinutes
        {
            get { return runtimeLimitMinutes; }
            set { runtimeLimitMinutes = value; }
        }
    }
}
