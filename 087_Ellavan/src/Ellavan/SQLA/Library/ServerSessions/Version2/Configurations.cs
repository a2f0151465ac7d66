/*
 * Holds settings read from IACNode attributes, each falling back to a built-in default when its
 * attribute is absent. ClassificationPatchSettings turns three integer attributes into TimeSpan
 * timeouts in seconds. ConnectionConfiguration reads five integers and clamps them in its setters.
 * CountersConfiguration is a plain holder with no node. The two node-backed classes read
 * everything once in the constructor, and on Dispose they dispose the node if it implements
 * IDisposable, so they own the node after construction.
 */
using System;
using Ellavan.AuditCore;


namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
    public partial class ClassificationPatchSettings : IDisposable
    {
        /// <summary>
        /// The static constructor builds this with 60, 30 and 300 seconds. LoadFrom copies from it
        /// for each attribute that is missing.
        /// </summary>
        public static readonly ClassificationPatchSettings Default;
        private readonly IACNode _node;

        private TimeSpan _batchTimeout;
        private TimeSpan _retryTimeout;
        private TimeSpan _totalTimeout;

        /// <summary>
        /// node must not be null, because LoadFrom dereferences it at once.
        /// </summary>
        public ClassificationPatchSettings(IACNode node)
        {
            _node = node;
            LoadFrom();
        }

        /// <summary>
        /// The runtime runs this before the first instance is created, so Default is ready when an
        /// instance's LoadFrom falls back to it.
        /// </summary>
        static ClassificationPatchSettings()
        {
            Default = new ClassificationPatchSettings();
            Default.SetBatchTimeout(TimeSpan.FromSeconds(60));
            Default.SetRetryTimeout(TimeSpan.FromSeconds(30));
            Default.SetTotalTimeout(TimeSpan.FromSeconds(300));
        }

        public void Dispose()
        {
            IDisposable d = _node as IDisposable;
            if (d != null)
                d.Dispose();
        }

        private void LoadFrom()
        {
            // Attribute values are whole seconds. For example, a value of 45 gives a 45-second
            // batch timeout.
            IACNodeAttribute tmp = _node.CheckAttribute(Globals.ActDmlClassificationBatchTimeout);
            if (tmp != null)
                SetBatchTimeout(TimeSpan.FromSeconds(tmp.GetInt32()));
            else
                SetBatchTimeout(Default.BatchTimeout);

            tmp = _node.CheckAttribute(Globals.ActDmlClassificationRetryTimeout);
            if (tmp != null)
                SetRetryTimeout(TimeSpan.FromSeconds(tmp.GetInt32()));
            else
                SetRetryTimeout(Default.RetryTimeout);

            tmp = _node.CheckAttribute(Globals.ActDmlClassificationTotalTimeout);
            if (tmp != null)
                SetTotalTimeout(TimeSpan.FromSeconds(tmp.GetInt32()));
            else
                SetTotalTimeout(Default.TotalTimeout);
        }

        public TimeSpan BatchTimeout
        {
            get
            {
                return _batchTimeout;
            }
        }

        private void SetBatchTimeout(TimeSpan value)
        {
            _batchTimeout = value;
        }

        public TimeSpan RetryTimeout
        {
            get
            {
                return _retryTimeout;
            }
        }

        private void SetRetryTimeout(TimeSpan value)
        {
            _retryTimeout = value;
        }

        public TimeSpan TotalTimeout
        {
            get
            {
                return _totalTimeout;
            }
        }

        private void SetTotalTimeout(TimeSpan value)
        {
            _totalTimeout = value;
        }
    }

    public partial class ConnectionConfiguration : IDisposable
    {
        /// <summary>
        /// These values go through the clamping setters, so Default already keeps the same ranges
        /// as loaded values.
        /// </summary>
        public static readonly ConnectionConfiguration Default = new ConnectionConfiguration
        {
            DmlCollectCommandTimeout = 1800,
            DmlManageCommandTimeout = 180,
            SnapshotCollectConnectionPoolCount = 4,
            DeadlockRetryCount = 3,
            DeadlockRetryTimeout = 10000
        };

        private readonly IACNode _node;

        private int dmlCollectCommandTimeout;
        private int dmlManageCommandTimeout;
        private int snapshotCollectConnectionPoolCount;
        private int deadlockRetryCount;
        private int deadlockRetryTimeout;

        /// <summary>
        /// The node name must match exactly, and the match is case-sensitive. A null node or any
        /// other name throws before anything is read.
        /// </summary>
        public ConnectionConfiguration(IACNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (node.Name != "ConnectionConfiguration")
                throw new ArgumentException("ConnectionConfiguration node required instead of " + node.Name);

            _node = node;
            LoadFrom();
        }

        public void Dispose()
        {
            IDisposable d = _node as IDisposable;
            if (d != null)
                d.Dispose();
        }

        /// <summary>
        /// Every value goes through its property setter. For example, a configured -5 becomes 0,
        /// and a pool count of 1 becomes 2.
        /// </summary>
        private void LoadFrom()
        {
            if (_node.CheckAttribute(Globals.ActDmlCollectCommandTimeout) != null)
                DmlCollectCommandTimeout = _node.GetAttributeInt32(Globals.ActDmlCollectCommandTimeout);
            else
                DmlCollectCommandTimeout = Default.DmlCollectCommandTimeout;

            if (_node.CheckAttribute(Globals.ActDmlManageCommandTimeout) != null)
                DmlManageCommandTimeout = _node.GetAttributeInt32(Globals.ActDmlManageCommandTimeout);
            else
                DmlManageCommandTimeout = Default.DmlManageCommandTimeout;

            if (_node.CheckAttribute(Globals.ActSnapshotCollectConnectionPoolCount) != null)
                SnapshotCollectConnectionPoolCount = _node.GetAttributeInt32(Globals.ActSnapshotCollectConnectionPoolCount);
            else
                SnapshotCollectConnectionPoolCount = Default.SnapshotCollectConnectionPoolCount;

            if (_node.CheckAttribute(Globals.ActDeadlockRetryCount) != null)
                DeadlockRetryCount = _node.GetAttributeInt32(Globals.ActDeadlockRetryCount);
            else
                DeadlockRetryCount = Default.DeadlockRetryCount;

            if (_node.CheckAttribute(Globals.ActDeadlockRetryTimeout) != null)
                DeadlockRetryTimeout = _node.GetAttributeInt32(Globals.ActDeadlockRetryTimeout);
            else
                DeadlockRetryTimeout = Default.DeadlockRetryTimeout;
        }

        public int DmlCollectCommandTimeout
        {
            get
            {
                return dmlCollectCommandTimeout;
            }
            set
            {
                // Negative values are stored as 0. Zero and positive values are kept as given.
                if (value < 0)
                    dmlCollectCommandTimeout = 0;
                else
                    dmlCollectCommandTimeout = value;
            }
        }

        public int DmlManageCommandTimeout
        {
            get
            {
                return dmlManageCommandTimeout;
            }
            set
            {
                if (value < 0)
                    dmlManageCommandTimeout = 0;
                else
                    dmlManageCommandTimeout = value;
            }
        }

        public int SnapshotCollectConnectionPoolCount
        {
            get
            {
                return snapshotCollectConnectionPoolCount;
            }
            set
            {
                // The minimum here is 2, not 0 as for the other settings: 0, 1 and negative values
                // all become 2.
                if (value < 2)
                    snapshotCollectConnectionPoolCount = 2;
                else
                    snapshotCollectConnectionPoolCount = value;
            }
        }

        public int DeadlockRetryCount
        {
            get
            {
                return deadlockRetryCount;
            }
            set
            {
                if (value < 0)
                    deadlockRetryCount = 0;
                else
                    deadlockRetryCount = value;
            }
        }

        public int DeadlockRetryTimeout
        {
            get
            {
                return deadlockRetryTimeout;
            }
            set
            {
                if (value < 0)
                    deadlockRetryTimeout = 0;
                else
                    deadlockRetryTimeout = value;
            }
        }
    }

    public class CountersConfiguration
    {
        private bool collectCounters = false;
        private int collectInterval;

        /// <summary>
        /// Collection is off by default. Neither setter checks the range of its value.
        /// </summary>
        public CountersConfiguration()
        {
            CollectCounters = false;
            CollectInterval = 10080; // week in minutes
        }

        public bool CollectCounters
        {
            get
            {
                return collectCounters;
            }
            set
            {
                collectCounters = value;
            }
        }

        public int CollectInterval
        {
            get
            {
                return collectInterval;
            }
            set
            {
                collectInterval = value;
            }
        }
    }
}
