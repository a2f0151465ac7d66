using System;
using GPMGMTLib;

namespace GPReportingLib
{
    /// <summary>
    /// Writes a Group Policy object's HTML report through GPMC.
    /// </summary>
    public sealed class GroupPolicyReportGenerator : IGroupPolicyReportGenerator
    {
        // The report schema the program names; GPMC's HTML report takes no schema, so it is only kept.
        private readonly Guid m_schemaId;

        public GroupPolicyReportGenerator(Guid schemaId)
        {
            m_schemaId = schemaId;
        }

        public void Save(string gpoId, string dcRole, string domainController, string filePath)
        {
            IGPM2 gpm = (IGPM2)new GPM();
            gpm.InitializeReporting(null);
            // GPMC names the controller by its DNS name, whose suffix is the domain it serves.
            string domainName = domainController.Substring(domainController.IndexOf('.') + 1);
            IGPMDomain domain = gpm.GetDomain(domainName, domainController, (int)DCMode.AnyDC);
            domain.GetGPO(gpoId).GenerateReportToFile(GPMReportType.repHTML, filePath).OverallStatus();
        }
    }
}
