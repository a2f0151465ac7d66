using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// A managed object found by name in the configuration server; every call reads the store
    /// anew, under the lock policy given.
    /// </summary>
    public abstract class ManagedObjectNode : IManagedObjectNode
    {
        private readonly Func<IConfigServer> serverFactory;
        private readonly ILockPolicy lockPolicy;

        protected ManagedObjectNode(Func<IConfigServer> serverFactory, string managedObjectName, ILockPolicy lockPolicy)
        {
            if (serverFactory == null) throw new ArgumentNullException(nameof(serverFactory));
            if (managedObjectName == null) throw new ArgumentNullException(nameof(managedObjectName));
            if (lockPolicy == null) throw new ArgumentNullException(nameof(lockPolicy));

            this.serverFactory = serverFactory;
            this.lockPolicy = lockPolicy;
            ManagedObjectName = managedObjectName;
        }

        public string ManagedObjectName { get; }

        protected string ManagedObjectPath
        {
            get { return NodeExtensions.BuildPath(ManagedObjects.Root, ManagedObjects.Name, ManagedObjectName); }
        }

        public IConfigServer GetServer()
        {
            return serverFactory();
        }

        public string GetCollectorPath(string collectorName)
        {
            return NodeExtensions.BuildPath(ManagedObjectPath, ManagedObjects.Item.AuditedSystems.Name, collectorName);
        }

        public IACNode GetNode()
        {
            return Locked(() => GetServer().RetrieveByPath(ManagedObjectPath));
        }

        public IACNode GetEmailsNode()
        {
            return Locked(() =>
            {
                using (IACNode node = GetServer().RetrieveByPath(ManagedObjectPath))
                {
                    return node.CheckChildByName(ManagedObjects.Item.Emails.Name) ?? node.AddChild(ManagedObjects.Item.Emails.Name);
                }
            });
        }

        private T Locked<T>(Func<T> action)
        {
            lockPolicy.Lock();
            try
            {
                return action();
            }
            finally
            {
                lockPolicy.Unlock();
            }
        }

        public void Dispose()
        {
        }
    }
}
