/*
 * Selects Group Policy Objects in one domain through the GPMC COM interfaces. For each selected
 * GPO it either asks an injected report generator to write an HTML report or runs a GPM backup,
 * and it returns one GroupPolicyResult per policy. Both public entry points go through
 * ProcessPolicies. That method binds the domain on first use, picks policies by an include or
 * exclude id list, and hands each found GPO, plus a folder of its own, to an action. The GPM
 * object and the domain are created together and cached, and every GPO search depends on that
 * binding having happened first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GPMGMTLib;
using GPReportingLib;
using GPReportingLib.CommandLine;

namespace GpoReporting
{
    public sealed class GroupPolicyReportFactory : IGroupPolicyReportFactory
    {
        /// <summary>
        /// Null until GetGpmDomain binds it on first use; after that the same domain and controller
        /// serve every call.
        /// </summary>
        private IGPMDomain m_objDomain;
        /// <summary>
        /// Created in LoadGpmDomain alongside m_objDomain. TryFindGpo and GetPoliciesExcept build
        /// their search criteria from it, so the domain must be loaded before they run.
        /// </summary>
        private GPM m_obj_GPM;
        private IGroupPolicyReportGenerator m_objReportGenerator;
        private string m_strDomain;
        /// <summary>
        /// Filled by Utilities.GetDomainParameters from the domain argument and later passed to the
        /// report generator as its domain role argument.
        /// </summary>
        private string m_strDCRole;
        /// <summary>
        /// Used only by the first GetDomain call. AnyDC and an empty controller name apply unless
        /// the matching constructor overrides them.
        /// </summary>
        private DCMode m_enumDCRole = DCMode.AnyDC;
        private string m_strDC = string.Empty;

        /// <summary>
        /// Initialize new instance of <see cref="GroupPolicyReportFactory"/> class.
        /// </summary>
        public GroupPolicyReportFactory(string strDomain, IGroupPolicyReportGenerator objReportGenerator)
        {
            m_objReportGenerator = objReportGenerator;
            // Both fields are written through ref by the helper. The other constructors chain here
            // and then set only the DC mode or controller name.
            Utilities.GetDomainParameters(strDomain, ref m_strDomain, ref m_strDCRole);
        }

        public GroupPolicyReportFactory(string strDomain, DCMode enmDCRole, IGroupPolicyReportGenerator objReportGenerator)
            : this(strDomain, objReportGenerator)
        {
            m_enumDCRole = enmDCRole;
        }

        public GroupPolicyReportFactory(string strDomain, string strDC, IGroupPolicyReportGenerator objReportGenerator)
            : this(strDomain, objReportGenerator)
        {
            m_strDC = strDC;
        }

        /// <summary>
        /// Lazy loading of GPMDomain.
        /// </summary>
        private IGPMDomain LoadGpmDomain(string strDomain, string strDC, DCMode enmDCRole)
        {
            // Replaces any earlier GPM object. It is called only from GetGpmDomain while
            // m_objDomain is null, so each factory binds to a domain once.
            m_obj_GPM = new GPM();
            ((IGPM2)m_obj_GPM).InitializeReporting(null);
            m_objDomain = ((IGPM2)m_obj_GPM).GetDomain(strDomain, strDC, (int)enmDCRole);
            Trace.TraceInformation("GPM Initialized for {0} domain with {1} Domain Controller", m_objDomain.Domain, m_objDomain.DomainController);
            return m_objDomain;
        }

        private IGPMDomain GetGpmDomain()
        {
            // The null-coalescing assignment loads the domain on the first call only.
            // GetDomainName, GetDomainControllerName and ProcessPolicies all reuse that binding.
            return m_objDomain ?? (m_objDomain = LoadGpmDomain(m_strDomain, m_strDC, m_enumDCRole));
        }

        /// <summary>
        /// Return public data for Domain specified at initialization.
        /// </summary>
        public string GetDomainName()
        {
            return GetGpmDomain().Domain;
        }

        private IEnumerable<GpoSettings> GetPolicies(IGPMDomain objDomain, PolicyIdCmdArgumentContainer objPolicyIdContainer)
        {
            // Only the Include action type selects policies by id; any other type, or a null
            // container, treats the listed ids as exclusions, and a null container returns every
            // policy.
            if (objPolicyIdContainer != null && objPolicyIdContainer.CmdTypeArgument == PolicyIdCmdActionType.Include)
            {
                return GetPoliciesById(objDomain, objPolicyIdContainer);
            }

            return GetPoliciesExcept(objDomain, objPolicyIdContainer);
        }

        private IEnumerable<GpoSettings> GetPoliciesById(IGPMDomain objDomain, PolicyIdCmdArgumentContainer objPolicyIdContainer)
        {
            List<GpoSettings> results = new List<GpoSettings>();
            // Each requested id yields at least one entry: a placeholder when the search finds
            // nothing, otherwise one entry per matching GPO. A repeated id is therefore processed
            // twice.
            foreach (Guid policyId in objPolicyIdContainer.PolicyIdList)
            {
                GPMGPOCollection gpoList;
                if (!TryFindGpo(policyId, out gpoList))
                {
                    // The placeholder has no GPO and is disabled. ProcessFoundPolicies reads the
                    // disabled flag as "not found" and never touches its null GPO.
                    GpoSettings notFound = new GpoSettings();
                    notFound.SetGpo(null);
                    notFound.SetId(policyId);
                    notFound.SetEnabled(false);
                    results.Add(notFound);
                    continue;
                }

                foreach (GPMGPO gpo in gpoList)
                {
                    results.Add(CreateGpoSettings(gpo));
                }
            }

            return results;
        }

        private bool TryFindGpo(Guid policyId, out GPMGPOCollection gpoList)
        {
            // Uses the m_obj_GPM and m_objDomain fields rather than a passed domain, so
            // GetGpmDomain must have run before this.
            GPMSearchCriteria searchCriteria = ((IGPM2)m_obj_GPM).CreateSearchCriteria();
            // The "B" format gives the braced form, e.g. {0a1b2c3d-0000-0000-0000-000000000000},
            // which is matched against the GPO ID property.
            searchCriteria.Add(GPMSearchProperty.gpoID, GPMSearchOperation.opEquals, policyId.ToString("B"));
            gpoList = m_objDomain.SearchGPOs(searchCriteria);
            return gpoList.Count != 0;
        }

        /// <summary>
        /// Return all policies of the domain except those listed in the container.
        /// </summary>
        private IEnumerable<GpoSettings> GetPoliciesExcept(IGPMDomain objDomain, PolicyIdCmdArgumentContainer objPolicyIdContainer)
        {
            // Note! Search in GPM objects, than create GpoSettings
            List<GpoSettings> results = new List<GpoSettings>();
            // Empty search criteria match every GPO in the domain.
            GPMGPOCollection gpoCollection = objDomain.SearchGPOs(((IGPM2)m_obj_GPM).CreateSearchCriteria());
            foreach (GPMGPO gpo in gpoCollection)
            {
                // The GPO's ID string is parsed into a Guid, so the comparison with the listed ids
                // does not depend on braces or letter case.
                if(objPolicyIdContainer != null && objPolicyIdContainer.PolicyIdList.Contains(new Guid(gpo.ID))) continue;
                results.Add(CreateGpoSettings(gpo));
            }

            return results;
        }

        /// <summary>
        /// Create <see cref="GpoSettings"/> object from given <see cref="GPMGPO"/>.
        /// </summary>
        private GpoSettings CreateGpoSettings(GPMGPO objGpo)
        {
            GpoSettings settings = new GpoSettings();
            settings.SetGpo(objGpo);
            settings.SetId(new Guid(objGpo.ID));
            // Enabled marks a GPO that was actually found, as opposed to the placeholders built in
            // GetPoliciesById.
            settings.SetEnabled(true);
            return settings;
        }

        public string GetDomainControllerName()
        {
            return GetGpmDomain().DomainController;
        }

        /// <summary>
        /// Generate a report of the given Group Policy Object using the report generator.
        /// </summary>
        private void SaveReport(GPMGPO objGpo, string strDomainRole, string strDomainController, ReportType enmReportType, string strFilePath)
        {
            m_objReportGenerator.Save(objGpo.ID, strDomainRole, strDomainController, strFilePath);
        }

        /// <summary>
        /// Generate a report for the given Group Policy Object(s)
        /// </summary>
        private IEnumerable<GroupPolicyResult> ProcessPolicies(string strDirectoryPath, PolicyIdCmdArgumentContainer objPolicyIdContainer, Action<GPMGPO, string> gpoAction)
        {
            IEnumerable<GpoSettings> policies = GetPolicies(GetGpmDomain(), objPolicyIdContainer);
            // In include mode the list is empty only when no ids were given. In exclude mode it is
            // empty when the domain has no GPOs or all of them were excluded. Either way, one
            // "doesn't exist" result is built per listed id.
            if (!policies.Any())
            {
                // Don't need to enter cycle inside enumeration.
                return CreateNotFoundResults(objPolicyIdContainer);
            }

            return ProcessFoundPolicies(strDirectoryPath, gpoAction, policies);
        }

        private IEnumerable<GroupPolicyResult> ProcessFoundPolicies(string strDirectoryPath, Action<GPMGPO, string> gpoAction, IEnumerable<GpoSettings> policies)
        {
            List<GroupPolicyResult> results = new List<GroupPolicyResult>();
            foreach (GpoSettings item in policies)
            {
                // Only placeholders from GetPoliciesById are disabled. They become failed results
                // without a folder being created.
                if (!item.IsEnabled())
                {
                    results.Add(CreateFailedResult(item.GetId(), $"Policy with id {item.GetId()} not found."));
                    continue;
                }

                GPMGPO curGpo = item.GetGpo();
                // Each GPO gets a folder named after its uppercased ID, e.g. {0a1b...} under
                // C:\Out becomes C:\Out\{0A1B...}. The folder is created outside the try, so an
                // error there ends the whole call rather than becoming a failed result.
                string dirFullPath = Path.Combine(strDirectoryPath, curGpo.ID.ToUpper());
                if (!Directory.Exists(dirFullPath))
                {
                    Directory.CreateDirectory(dirFullPath);
                }

                try
                {
                    // Any exception from the report or backup action becomes a failed result
                    // carrying its message, and the loop continues with the next policy.
                    gpoAction(curGpo, dirFullPath);

                    // The success Id is the uppercased braced GPM ID. Failed results instead use
                    // Guid.ToString's default form.
                    results.Add(new GroupPolicyResult {Name = GetGpoDisplayName(curGpo), Id = curGpo.ID.ToUpper(), Result = GroupPolicyGenerationResult.Succeeded});
                }
                catch (Exception ex)
                {
                    results.Add(CreateFailedResult(item.GetId(), ex.Message));
                    Trace.TraceError("Error: {0} ", ex.ToString());
                }

                Trace.TraceInformation("---------------------------------------------------");
            }

            return results;
        }

        /// <summary>
        /// Generate HTML reports for the given Group Policy Objects.
        /// </summary>
        public IEnumerable<GroupPolicyResult> GenerateHtmlReport(PolicyIdCmdArgumentContainer objPolicyIdContainer, string strHtmlDirectoryPath)
        {
            return ProcessPolicies(strHtmlDirectoryPath, objPolicyIdContainer, GenerateGpoHtmlReport);
        }

        /// <summary>
        /// Generate html report 
        /// </summary>
        private void GenerateGpoHtmlReport(GPMGPO objGpo, string gpRptDirPath)
        {
            string gpName = GetGpoDisplayName(objGpo);
            Trace.TraceInformation("Generating HTML report for {0} ({1})", gpName, objGpo.ID);
            // The report is always written as DesiredState.htm in the GPO's own folder, using the
            // role from the constructor and the cached controller name.
            SaveReport(objGpo, m_strDCRole, GetDomainControllerName(), ReportType.Html, Path.Combine(gpRptDirPath, "DesiredState.htm"));
        }

        private static string GetGpoDisplayName(GPMGPO objGpo)
        {
            string strGpoDisplayName = string.Empty;
            try
            {
                strGpoDisplayName = objGpo.DisplayName;
            }
            catch (Exception ex)
            {
                // A GPO whose DisplayName can't be read still gets a name: its ID with the braces
                // trimmed, e.g. {0A1B...} becomes 0A1B....
                Trace.TraceWarning(String.Format("Cannot get display name for GPO {0}. {1}", objGpo.ID, ex));
                strGpoDisplayName = objGpo.ID.TrimStart('{').TrimEnd('}');
            }

            return strGpoDisplayName;
        }

        public IEnumerable<GroupPolicyResult> CreateGpoBackup(PolicyIdCmdArgumentContainer objPolicyIdContainer, string strBackupDirectoryPath)
        {
            return ProcessPolicies(strBackupDirectoryPath, objPolicyIdContainer, BackupGpo);
        }

        private static void BackupGpo(GPMGPO objGpo, string strBackupDir)
        {
            GPMStatusMsgCollection oGPMStatusMsgCollection = null;
            string strGpo = GetGpoDisplayName(objGpo);
            Trace.TraceInformation("Creating GPO Backup for {0} ({1})", strGpo, objGpo.ID);
            object o1 = null;
            object o2;
            // Backs up into the GPO's own folder with an empty comment. The ref and out objects
            // are required by the call and are not read afterwards.
            var objResult = objGpo.Backup(strBackupDir, string.Empty, ref o1, out o2);
            oGPMStatusMsgCollection = objResult.Status;
            objResult.OverallStatus();
            Trace.TraceInformation("GPO Backup is Created for {0} ({1})", strGpo, objGpo.ID);
            // Any status message counts as a failure here, and the "created" log line above has
            // already been written by then. All messages are appended into one exception, which
            // ProcessFoundPolicies turns into a failed result.
            if (oGPMStatusMsgCollection.Count > 0)//Backup CreationFailed
            {
                string strError = "Backup Creation Failed for " + strGpo + " : " + objGpo.ID;
                foreach (GPMStatusMessage x in oGPMStatusMsgCollection)
                {
                    strError += x.Message + Environment.NewLine;
                }
                throw new Exception(strError);
            }
        }

        private static IEnumerable<GroupPolicyResult> CreateNotFoundResults(PolicyIdCmdArgumentContainer objPolicyIdContainer)
        {
            // Sized to the id list. Every listed id becomes one failed result, including ids that
            // were given for exclusion.
            List<GroupPolicyResult> results = new List<GroupPolicyResult>(objPolicyIdContainer.PolicyIdList.Count);
            foreach (Guid policyGuid in objPolicyIdContainer.PolicyIdList)
            {
                results.Add(CreateFailedResult(policyGuid));
            }
            return results;
        }

        private static GroupPolicyResult CreateFailedResult(Guid policyId)
        {
            return CreateFailedResult(policyId, $"Policy with id {policyId} doesn't exist.");
        }

        private static GroupPolicyResult CreateFailedResult(Guid policyId, string strError)
        {
            // The Id uses Guid.ToString's default form, without braces and in lowercase, unlike
            // the uppercased GPM ID in success results.
            return new GroupPolicyResult { Id = policyId.ToString(), Result = GroupPolicyGenerationResult.Failed, Error = strError };
        }

        /// <summary>
        /// Marked Serializable, so its three public string fields can be written and read back by
        /// .NET serialization.
        /// </summary>
        [Serializable]
        public class BACKUPEDGPO
        {
            public string m_strDisplayName;

            public string m_strGUID;

            public string m_strBackupDir;
        }
    }
}
