/*
 * Finds nodes under System/Ellavan_Auditor/ManagedObjects for one IConfigServer. Three getters
 * cache their node in a field, each building on the one before: managed objects, then its
 * AuditCore child, then SMTPSettings. The legacy getters retrieve the root afresh on each call and
 * walk down through CheckNode. CheckNode adds any missing child, so those getters return a node
 * whenever the root is found.
 */
using Ellavan.AuditCore;
using ELMLib.Helpers;
using System;

namespace ELMLib.Configuration
{
    public class ConfigurationManager
    {
        private IConfigServer _configServer;
        private IACNode _managedObjectsNode;
        private IACNode _commonSettingsNode;
        private IACNode _smtpSettingsNode;
        public const string auditedSystemGuid = "e8f4ac2f-098c-8cc5-22f2-9339d551325a";

        public ConfigurationManager(IConfigServer configServer)
        {
            _configServer = configServer;
        }

        public IACNode GetLegacyMONode(Guid moGuid)
        {
            // This lookup adds nothing. Guid.ToString gives hyphen-grouped hex digits without
            // braces, and the result is null when the node is absent.
            return _configServer.RetrieveByPath("System/Ellavan_Auditor/ManagedObjects" + string.Format(@"/{0}/{1}/{2}", "1", "0", moGuid));
        }

        internal IACNode GetManagedObjectsNode()
        {
            return _managedObjectsNode ?? (_managedObjectsNode = _configServer.RetrieveByPath("System/Ellavan_Auditor/ManagedObjects"));
        }

        internal IACNode GetCommonSettingsNode()
        {
            // A null result is stored as null, so the ?? check looks the node up again on the next
            // call instead of caching the miss.
            return _commonSettingsNode ?? (_commonSettingsNode = GetManagedObjectsNode().CheckChildByName("AuditCore"));
        }

        internal IACNode GetSMTPSettingsNode()
        {
            return _smtpSettingsNode ?? (_smtpSettingsNode = GetCommonSettingsNode().CheckChildByName("SMTPSettings"));
        }

        internal IACNode GetSQLReportingSettingsNode()
        {
            // This bypasses the cached nodes: it retrieves the root again and adds AuditCore and
            // SQLReportingSettings if they are missing.
            return CheckNode("SQLReportingSettings", CheckNode("AuditCore", _configServer.RetrieveByPath("System/Ellavan_Auditor/ManagedObjects")));
        }

        public IACNode GetLegacyMOAccountNode(Guid moGuid)
        {
            // The path runs root, braced key, "1", "0", then the GUID string, and every missing
            // level is added.
            var moNode = CheckNode(moGuid.ToString(), CheckNode("0", CheckNode("1", CheckNode("{8985e910-9c18-405e-9963-f150b1c4079e}", _configServer.RetrieveByPath("System/Ellavan_Auditor/ManagedObjects")))));

            var monoAccountNode = moNode.CheckChildByName("Account");
            // A new Account node gets the type "Account" and empty Username and Password
            // attributes, so later attribute reads find both.
            if (monoAccountNode == null)
            {
                monoAccountNode = moNode.AddChild("Account");
                monoAccountNode.SetType("Account");
                monoAccountNode.SetEmptyAttribute("Username");
                monoAccountNode.SetEmptyAttribute("Password");
            }
            return monoAccountNode;
        }

        public IACNode GetLegacyManagedObjectsNode()
        {
            return CheckNode("0", CheckNode("1", CheckNode("{8985e910-9c18-405e-9963-f150b1c4079e}", _configServer.RetrieveByPath("System/Ellavan_Auditor/ManagedObjects"))));
        }

        public IACNode GetLegacyReportingSettingsRootNode()
        {
            return CheckNode("SQLReportingSettings", CheckNode("1", CheckNode("{8985e910-9c18-405e-9963-f150b1c4079e}", _configServer.RetrieveByPath("System/Ellavan_Auditor/ManagedObjects"))));
        }

        /// <summary>
        /// Returns the existing child named nodeName or adds it; currentNode must not be null.
        /// </summary>
        private static IACNode CheckNode(string nodeName, IACNode currentNode)
        {
            var childNode = currentNode.CheckChildByName(nodeName);
            if (null == childNode)
            {
                childNode = currentNode.AddChild(nodeName);
            }
            return childNode;
        }

        /// <summary>
        /// The root is retrieved with a second argument of 0 and disposed at once. Nothing is
        /// returned, and any exception from the retrieval propagates to the caller.
        /// </summary>
        public static void CheckNaRoot()
        {
            using (
                IACNode naRoot =
                    Ellavan.AuditCore.ConfigServerFactory.GetInstance().RetrieveByPath(@"System/Ellavan_Auditor/ManagedObjects", 0))
            {
            };
        }

        /// <summary>
        /// Returns true only when the watchdog timestamp is null or empty; any stored timestamp
        /// makes it false.
        /// </summary>
        public static bool IsSpaceAvailableByWatchDog()
        {
            var timeStamp =
                RegistryHelper.GetWatchDogOutOfSpaceTimestamp(Environment.Is64BitProcess);
            return String.IsNullOrEmpty(timeStamp);
        }
    }
}
