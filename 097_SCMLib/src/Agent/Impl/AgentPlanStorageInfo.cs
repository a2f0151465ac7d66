/*
 * Holds per-plan storage for two outgoing queues, health-log errors and activity nodes, plus the
 * HTTP bulk outputs that upload them. Each queue has a storage manager built from its options and
 * a TwinStorageIo layered on that manager with a pair of serializers. Both are created lazily on
 * first access to any property that needs them. Dispose releases whatever was created, readers
 * before managers, then the upload outputs.
 */
using Ellavan.AuditCore;
using Ellavan.WSA.Common;
using System;
using SCMLib.Agent.Http.Impl;
using SCMLib.HostImpl;
using SCMLib.HostImpl.AuditArchive;
using SCMLib.ServerSessions;
using SCMLib.Storage;
using SCMLib.Streams.Util;

namespace SCMLib.Agent.Impl
{
    internal class AgentPlanStorageInfo : IDisposable
    {
        TwinStorageManager healthLogQueues;
        TwinStorageIo<Error, byte[]> healthLogs;
        TwinStorageManagerOptions healthLogQueueOptions;

        TwinStorageManager activityQueues;
        TwinStorageIo<IACNode, byte[]> activities;
        TwinStorageManagerOptions activityQueueOptions;

        string mpId;
        private HttpBulkOutput auditUploadOutput;
        private HttpBulkOutput healthUploadOutput;
        private bool disposed;

        public AgentPlanStorageInfo(string mpId)
        {
            this.PlanId = mpId;
        }

        public string PlanId { get => mpId; protected set => mpId = value; }

        public HttpBulkOutput AuditUploadOutput { get => auditUploadOutput; set => auditUploadOutput = value; }
        public HttpBulkOutput HealthUploadOutput { get => healthUploadOutput; set => healthUploadOutput = value; }


        /// <summary>
        /// Accessing this builds the manager from HealthLogQueueStorageOption if it does not exist
        /// yet, so that option must be assigned beforehand. Later changes to the option do not
        /// affect a manager that was already created.
        /// </summary>
        public TwinStorageManager HealthLogQueueStorage
        {
            get
            {
                CreateHealthStorageIfNotCreated();
                return healthLogQueues;
            }
        }
        public TwinStorageIo<Error, byte[]> HealthLogQueueIo
        {
            get
            {
                CreateIocIfNotCreated();
                return healthLogs;
            }
        }
        /// <summary>
        /// Returns the output side of the lazily built Io; obtaining it also creates the health
        /// storage manager if needed.
        /// </summary>
        public IOutputConveyer<Error> HealthLogQueueOutput
        {
            get
            {
                CreateIocIfNotCreated();
                return healthLogs.GetOutput;
            }
        }


        public TwinStorageIo<IACNode, byte[]> ActivityQueueIo
        {
            get
            {
                CreateActivityIocIfNotCreated();
                return activities;
            }
        }
        public TwinStorageManager ActivityQueueStorage
        {
            get
            {
                CreateActivityStorageIfNotCreated();
                return activityQueues;
            }
        }


        public IOutputConveyer<IACNode> ActivityQueueOutput
        {
            get
            {
                CreateActivityIocIfNotCreated();
                return activities.GetOutput;
            }
        }

        /// <summary>
        /// Setting null throws ArgumentNullException, but the getter returns null until a value has
        /// been set.
        /// </summary>
        internal TwinStorageManagerOptions HealthLogQueueStorageOption
        {
            get => healthLogQueueOptions;
            set
            {
                healthLogQueueOptions = value ?? throw new ArgumentNullException();
            }
        }

        internal TwinStorageManagerOptions ActivityQueueStorageOption
        {
            get => activityQueueOptions;
            set
            {
                activityQueueOptions = value ?? throw new ArgumentNullException();
            }
        }

        private void CreateHealthStorageIfNotCreated()
        {
            if(healthLogQueues != null)
            {
                return;
            }

            healthLogQueues = PlanStorageInfo.CreateStorage(healthLogQueueOptions);
        }

        /// <summary>
        /// The manager is created first because the Io is layered on it; Error items use
        /// BinarySerializer&lt;Error&gt;, and the byte[] side uses TrivialBinarySerializer.
        /// </summary>
        private void CreateIocIfNotCreated()
        {
            if(healthLogs != null)
            {
                return;
            }

            CreateHealthStorageIfNotCreated();
            healthLogs = new TwinStorageIo<Error, byte[]>(
                                                            healthLogQueues,
                                                            new BinarySerializer<Error>(),
                                                            new TrivialBinarySerializer(),
                                                            100
                                                         );
        }




        private void CreateActivityStorageIfNotCreated()
        {
            if(activityQueues != null)
            {
                return;
            }

            activityQueues = PlanStorageInfo.CreateStorage(activityQueueOptions);
        }

        /// <summary>
        /// Uses the same layering as the health queue, with AcNodeBinarySerializer for IACNode
        /// items.
        /// </summary>
        private void CreateActivityIocIfNotCreated()
        {
            if(activities != null)
            {
                return;
            }

            CreateActivityStorageIfNotCreated();
            activities = new TwinStorageIo<IACNode, byte[]>(
                                                                activityQueues,
                                                                new AcNodeBinarySerializer(),
                                                                new TrivialBinarySerializer(),
                                                                100
                                                           );
        }

        /// <summary>
        /// Calls after the first do nothing. Each Io is disposed before its manager, and the
        /// null-conditional calls skip any queue that was never created because no property touched
        /// it.
        /// </summary>
        public void Dispose()
        {
            if(disposed)
            {
                return;
            }

            healthLogs?.Dispose();
            healthLogQueues?.Dispose();
            activities?.Dispose();
            activityQueues?.Dispose();

            AuditUploadOutput?.Dispose();
            HealthUploadOutput?.Dispose();
            disposed = true;
        }
    }
}
