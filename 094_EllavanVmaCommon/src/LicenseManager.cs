/*
 * Reads this collector's license from the configuration server and records license usage per scope
 * item. GetLicense loads the licenses node and copies this collector's license info into a License
 * object. UpdateLicenseUsage walks or builds a three-level path under the license usage node
 * (collector guid, then scope item id, then usage node) and stores each newly created level before
 * going deeper. It then writes the usage count.
 */
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.Vma.Common
{
    public class LicenseManager : ILicenseManager
    {
        #region Fields (3) 

        private readonly IConfigServer m_configServer;
        /// <summary>
        /// Name of the usage node created under each scope item.
        /// </summary>
        private readonly string m_scopeNodeTypeGuid = "19B47A38-66F0-457c-AE39-B8F05EC0DF65";
        /// <summary>
        /// Written as the DepartmentGuid attribute of each usage node.
        /// </summary>
        private readonly string m_scopeNodeTypeGuidGuid = "19B47A38-66F0-457c-AE39-B8F05EC0DF65";

        #endregion Fields 

        #region Constructors (1) 

        public LicenseManager(IConfigServer configServer)
        {
            m_configServer = configServer;
        } 

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 

        public ILicense GetLicense()
        {
            // The licenses node is disposed when the method returns, after every value has been
            // copied into the License.
            using (var licenseNode = m_configServer.RetrieveByPath(Constants.LicensesNodePath))
            {
                var licenseInfo = licenseNode.GetLicenseInfo(Ellavan.Vma.Common.Configurations.CollectorConfigStorePaths.CollectorGuid);

                // Every flag except IsOutOfCompliance comes from this collector's license entry;
                // IsOutOfCompliance is read from the licenses node itself.
                var license = new License
                                  {
                                      DaysLeft = licenseInfo.DaysLeft(),
                                      IsExpired = licenseInfo.IsExpired(),
                                      IsFreeware = licenseInfo.IsFreeware(),
                                      LicenseType = licenseInfo.Type,
                                      IsUnavailable = licenseInfo.IsUnavailable(),
                                      IsEvaluation = licenseInfo.IsEvaluation(),
                                      IsOutOfCompliance = licenseNode.IsOutOfCompliance()
                                  };
                return license;
            } 
        }

        /// <summary>
        /// Sets UsedCurrently to usages on the node at collector guid, scope item id and usage node
        /// under the usage path. Each level is looked up by name before it is created, so a repeat
        /// call with the same id updates the same node instead of adding a duplicate.
        /// </summary>
        public void UpdateLicenseUsage(string scopeItemID, int usages)
        {
            using (var usageNode = m_configServer.RetrieveByPath(Constants.LicenseUsagePath))
            {
                IACNode mo = null;
                IACNode scopeItem = null;
                IACNode scopeItemUsage = null;
                try
                {
                    // CheckChildByName returning null marks a missing level, which is then
                    // created.
                    mo = usageNode.CheckChildByName(Ellavan.Vma.Common.Configurations.CollectorConfigStorePaths.CollectorGuid);
                    if (mo == null)
                    {
                        mo = ACNodeFactory.CreateNode(Ellavan.Vma.Common.Configurations.CollectorConfigStorePaths.CollectorGuid);
                        usageNode.AddChild(mo);
                        // Each new node is stored through its parent with esmUpdate before any
                        // child is added below it, so the hierarchy is persisted parent first.
                        m_configServer.Store(usageNode, Ellavan.AuditCore.EnumStoreMode.esmUpdate);
                    }

                    scopeItem = mo.CheckChildByName(scopeItemID);
                    if (scopeItem == null)
                    {
                        scopeItem = ACNodeFactory.CreateNode(scopeItemID);
                        mo.AddChild(scopeItem);
                        m_configServer.Store(mo, Ellavan.AuditCore.EnumStoreMode.esmUpdate);
                    }

                    scopeItemUsage = scopeItem.CheckChildByName(this.m_scopeNodeTypeGuid);
                    if (scopeItemUsage == null)
                    {
                        scopeItemUsage = ACNodeFactory.CreateNode(this.m_scopeNodeTypeGuid, "Licensed Scope Item Usage");
                        scopeItem.AddChild(scopeItemUsage);
                        m_configServer.Store(scopeItem, Ellavan.AuditCore.EnumStoreMode.esmUpdate);
                    }

                    // The attributes are set and stored on every call, even when no level was
                    // created.
                    scopeItemUsage.SetAttribute("UsedCurrently", usages);
                    scopeItemUsage.SetAttribute("DepartmentGuid", m_scopeNodeTypeGuidGuid);
                    m_configServer.Store(scopeItemUsage, Ellavan.AuditCore.EnumStoreMode.esmUpdate);
                }
                finally
                {
                    // The three child nodes are disposed here even when an exception is thrown
                    // midway; usageNode is released by the surrounding using.
                    if (mo != null)
                    {
                        mo.Dispose();
                    }

                    if (scopeItem != null)
                    {
                        scopeItem.Dispose();
                    }

                    if (scopeItemUsage != null)
                    {
                        scopeItemUsage.Dispose();
                    }
                }
            } 
        }

        #endregion Methods 
    }
}
