/*
 * Resolves a managed object's name to its config-server GUID and account settings. The constructor
 * stores the name and then scans the children of ManagedObjects. It looks for the first child
 * whose Name matches case-insensitively and whose TypeName is "File Servers". That child's node
 * name becomes the GUID, which is then used to load AccountInfo. Construction throws when no child
 * matches, so any constructed instance has a non-empty GUID.
 */
using System;

namespace ELMLib.Configuration
{
    public class ConfigServerMOConfiguration
    {
        private string _managedObjectGuid;
        private AccountInfo _managedObjectAccountInfo;
        private string _managedObjectName;
        public ConfigServerMOConfiguration(string managedObjectName)
        {
            // The name must be set first, because ReadManagedObjectSettings compares each child's
            // Name attribute against ManagedObjectName.
            SetManagedMonjectName(managedObjectName);
            ReadManagedObjectSettings();
        }

        private void ReadManagedObjectSettings()
        {
            using (var manageObjectsNode = Ellavan.AuditCore.ConfigServerFactory.GetInstance().RetrieveByPath("System/Ellavan_Auditor/ManagedObjects"))
            {
                foreach (var child in manageObjectsNode.GetChildrenDict())
                {
                    try
                    {
                        // CheckAttribute results are null-checked below, so children lacking
                        // either attribute are skipped rather than failing.
                        var manageObjectNameNode = child.Value.CheckAttribute("Name");
                        var typeNameNode = child.Value.CheckAttribute("TypeName");
                        if (manageObjectNameNode != null && typeNameNode != null &&
                            manageObjectNameNode.GetString().Equals(ManagedObjectName, StringComparison.OrdinalIgnoreCase) &&
                            typeNameNode.GetString().Equals("File Servers", StringComparison.OrdinalIgnoreCase))
                        {
                            // The GUID is the child node's own name, not an attribute. The break
                            // keeps the first match in dictionary order.
                            SetManagedObjectGuid(child.Value.Name);

                            break;
                        }
                    }
                    catch{}
                }
            }
            // This covers both no matching child and a match whose node name is empty.
            if (string.IsNullOrEmpty(ManagedObjectGuid))
                throw new Exception("ELMDataAccess.ConfigServerMOConfiguration.ReadManagedObjectSettings: Cannot read ManagedObjectGuid");
            SetManagedObjectAccountInfo(AccountInfo.GetAccountInfoSettings(ManagedObjectGuid));
        }

        public string ManagedObjectGuid
        {
            get { return _managedObjectGuid; }
        }
        private void SetManagedObjectGuid(string moGuid)
        {
            _managedObjectGuid = moGuid;
        }

        public AccountInfo AccountInfo
        {
            get { return _managedObjectAccountInfo; }
        }
        private void SetManagedObjectAccountInfo(AccountInfo managedObjectAccountInfo)
        {
            _managedObjectAccountInfo = managedObjectAccountInfo;
        }

        public string ManagedObjectName
        {
            get { return _managedObjectName; }
        }
        private void SetManagedMonjectName(string managedObjectName)
        {
            _managedObjectName = managedObjectName;
        }
    }
}
