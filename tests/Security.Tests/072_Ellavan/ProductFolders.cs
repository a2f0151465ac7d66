using System;
using System.IO;
using Ellavan.AuditCore;
using Microsoft.Win32;
using Security.Tests.AuditCore;

namespace Security.Tests.PEA
{
    /// <summary>
    /// The folders and stores the IUT and PEA engines reach: the Data360Dsp data path (Mono's file
    /// registry), the Task Scheduler stand-in's folder and the configuration store with its /Root/Audit
    /// tree, each new for every test.
    /// </summary>
    public abstract class ProductFoldersTest : StoreFolderTest, IDisposable
    {
        private const string DataPathKey = @"SOFTWARE\Ellavan\Data360Dsp";
        protected readonly IConfigServer Server = ConfigServerFactory.GetInstance();
        protected string DataPath => Path.Combine(Dir, "data");

        protected ProductFoldersTest()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DataPathKey))
                key.SetValue(string.Empty, DataPath);
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STANDIN_DIR", Path.Combine(Dir, "tasks"));
            using (IACNode root = ACNodeFactory.CreateNode("Root"))
            {
                root.AddChild("Audit");
                Server.Store(root, EnumStoreMode.esmUpdate);
            }
        }

        /// <summary>
        /// The managed object's entry under /Root/Audit/AccountTarget/&lt;audited system&gt;/Managed Objects,
        /// where the legacy account is kept.
        /// </summary>
        protected void StoreLegacyManagedObject(string auditedSystem, Guid moGuid)
        {
            using (IACNode audit = Server.RetrieveByPath("/Root/Audit"))
            {
                audit.AddChild("AccountTarget").AddChild(auditedSystem).AddChild("Managed Objects").AddChild(moGuid.ToString("B"));
                Server.Store(audit, EnumStoreMode.esmUpdate);
            }
        }

        public new void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(DataPathKey, false);
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STANDIN_DIR", null);
            base.Dispose();
        }
    }
}
