using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using Ellavan.ADA.Common;
using Ellavan.AuditCore;

namespace Ellavan.ADA.ConfigFileEngine
{
    /// <summary>
    /// Reads the tasks of the given audited systems from the configuration server: each managed
    /// object under /ManagedObjects (its node name the container id, its Name the domain) that has
    /// one of them under AuditedSystems is a task (its ScopeItemId and
    /// LogonSessionStorageEnabled there); its RequestorSettings give the data-processing
    /// account, /_CONFIGURATION/Common/AuditArchiveSettings the long-term storage.
    /// </summary>
    public class TaskInfoConfigServerNewSchemaStorage
    {
        private const string ManagedObjectsPath = "/ManagedObjects";
        private const string ArchiveSettingsPath = "/_CONFIGURATION/Common/AuditArchiveSettings";

        private readonly List<Guid> auditedSystems;

        public TaskInfoConfigServerNewSchemaStorage(IEnumerable<Guid> auditedSystems)
        {
            this.auditedSystems = auditedSystems.ToList();
        }

        public List<CTaskInfo> Load()
        {
            var tasks = new List<CTaskInfo>();
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            LongTermStorageSettings storage = ReadStorageSettings(configServer);

            using (IACNode managedObjects = configServer.RetrieveByPathIfExists(ManagedObjectsPath))
            {
                if (managedObjects == null)
                {
                    return tasks;
                }

                for (uint i = 0; i < managedObjects.GetChildCount(); i++)
                {
                    IACNode managedObject = managedObjects.GetChildByIndex(i);
                    Guid containerId;
                    if (!Guid.TryParse(managedObject.GetName(), out containerId))
                    {
                        continue;
                    }

                    IACNode systems = managedObject.CheckChildByName("AuditedSystems");
                    foreach (Guid auditedSystem in auditedSystems)
                    {
                        IACNode system = systems?.CheckChildByName(auditedSystem.ToString());
                        if (system == null)
                        {
                            continue;
                        }

                        var task = new CTaskInfo
                        {
                            ContainerId = containerId,
                            AuditedSystemId = auditedSystem,
                            DomainName = managedObject.GetAttributeString("Name", string.Empty),
                            LogonSessionStorageEnabled = system.GetAttributeBool("LogonSessionStorageEnabled", false),
                            LongTermStorageSettings = storage
                        };
                        Guid scopeItemId;
                        if (Guid.TryParse(system.GetAttributeString("ScopeItemId", string.Empty), out scopeItemId))
                        {
                            task.ScopeItemId = scopeItemId;
                        }

                        IACNode account = managedObject.CheckChildByName("RequestorSettings");
                        if (account != null)
                        {
                            task.DataProcessingAccount.UserName = account.GetAttributeString("Username", string.Empty);
                            task.DataProcessingAccount.Password = ToSecureString(account.GetAttributeString("Password", string.Empty));
                        }
                        tasks.Add(task);
                    }
                }
            }

            Trace.TraceInformation("{0} task(s) loaded from the configuration server", tasks.Count);
            return tasks;
        }

        private static LongTermStorageSettings ReadStorageSettings(IConfigServer configServer)
        {
            var settings = new LongTermStorageSettings();
            using (IACNode archive = configServer.RetrieveByPathIfExists(ArchiveSettingsPath))
            {
                if (archive != null)
                {
                    settings.Path = archive.GetAttributeString("Path", string.Empty);
                    settings.UseCustomCredentials = archive.GetAttributeBool("UseCustomCredentials", false);
                    settings.UserName = archive.GetAttributeString("UserName", string.Empty);
                    settings.Password = archive.GetAttributeString("Password", string.Empty);
                }
            }
            return settings;
        }

        private static SecureString ToSecureString(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }
    }
}
