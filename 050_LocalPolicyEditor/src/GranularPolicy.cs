/*
 * Applies audit subcategory settings either to the local machine through LocalGranularPolicy or to
 * a named server by running one remote command per subcategory through ProcessRuner. A null or
 * empty server name means local. Reading settings is only possible locally, and a remote read
 * throws NotSupportedException. The public params overloads turn their arguments into dictionaries
 * keyed by GUID and pass them to the protected overloads, which choose the local or remote path.
 */
namespace LocalPolicyEditor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;

    public class GranularPolicy : IGranularPolicy
    {
        protected string server;
        /// <summary>
        /// Null means the remote command runs without explicit credentials.
        /// </summary>
        protected NetworkCredential cred;

        /// <summary>
        /// The policy of the local machine.
        /// </summary>
        public GranularPolicy()
            : this(null)
        {
        }

        public GranularPolicy(string srv)
        {
            this.server = srv;
        }

        public GranularPolicy(string srv, NetworkCredential cred) :
            this(srv)
        {
            this.cred = cred;
        }

        #region IGranularPolicy Members

        /// <summary>
        /// Duplicate GUIDs collapse to one entry, so each subcategory is set once.
        /// </summary>
        public virtual void SetAuditSubcategoryInformation(AuditEventOption value, params Guid[] subAudits)
        {
            Dictionary<Guid, AuditEventOption> d = new Dictionary<Guid, AuditEventOption>();
            foreach (Guid g in subAudits)
            {
                d[g] = value;
            }

            this.SetAuditSubcategoryInformation(d);
        }

        /// <summary>
        /// The result holds one entry per distinct GUID returned by the local query, in dictionary
        /// key order.
        /// </summary>
        public virtual AuditPolicyInformationCollection GetAuditSubcategoryInformation(params Guid[] subAudits)
        {
            IDictionary<Guid, AuditEventOption> settings =
                this.GetAuditSubcategoryInformation(new List<Guid>(subAudits));

            AuditPolicyInformationCollection result = new AuditPolicyInformationCollection();

            foreach (Guid g in settings.Keys)
            {
                AUDIT_POLICY_INFORMATION info = new AUDIT_POLICY_INFORMATION();
                info.AuditSubCategoryGuid = g;
                info.AuditingInformation = settings[g];

                result.Add(info);
            }

            return result;
        }

        #endregion

        protected void SetAuditSubcategoryInformation(IDictionary<Guid, AuditEventOption> auditSettings)
        {
            // An empty string is treated the same as null, so both select the local machine.
            if (String.IsNullOrEmpty(this.server))
            {
                this.SetAuditSubcategoryInformationLocal(auditSettings);
                return;
            }

            SetAuditSubcategoryInformationRemote(this.server, this.cred, auditSettings);
        }

        protected IDictionary<Guid, AuditEventOption> GetAuditSubcategoryInformation(
            ICollection<Guid> subAudits)
        {
            if (!String.IsNullOrEmpty(this.server))
            {
                throw new NotSupportedException();
            }
            return GetAuditSubcategoryInformationLocal(subAudits);
        }

        /// <summary>
        /// The query's results are keyed by subcategory GUID. A GUID that appears twice keeps the
        /// later value.
        /// </summary>
        private IDictionary<Guid, AuditEventOption> GetAuditSubcategoryInformationLocal(ICollection<Guid> subAudits)
        {
            Dictionary<Guid, AuditEventOption> result = new Dictionary<Guid, AuditEventOption>();

            LocalGranularPolicy lgp = new LocalGranularPolicy();

            foreach (AUDIT_POLICY_INFORMATION t in lgp.GetAuditSubcategoryInformation(new List<Guid>(subAudits).ToArray()))
            {
                result[t.AuditSubCategoryGuid] = t.AuditingInformation;
            }

            return result;
        }

        /// <summary>
        /// Makes one native call per subcategory. If a call throws, the earlier subcategories stay
        /// applied.
        /// </summary>
        private void SetAuditSubcategoryInformationLocal(IDictionary<Guid, AuditEventOption> auditSettings)
        {
            LocalGranularPolicy lgp = new LocalGranularPolicy();

            foreach (Guid g in auditSettings.Keys)
            {
                lgp.SetAuditSubcategoryInformation(auditSettings[g], g);
            }
        }

        private static void SetAuditSubcategoryInformationRemote(string server, NetworkCredential cred,
                                                                 IDictionary<Guid, AuditEventOption> auditSettings)
        {
            // The runner is disposed when the loop ends or throws. Credentials are passed only
            // when cred is non-null.
            using (ProcessRuner pr = cred == null ? new ProcessRuner(server) : new ProcessRuner(server, cred.UserName, cred.Password)) {
                foreach (Guid ev in auditSettings.Keys)
                {
                    int ret;

                    string set = SetAuditStatus(ev, auditSettings[ev]);
                    ret =
                        pr.RunWithoutOutput(
                            ResourceStringCache.LookupString(-1028959333),
                            string.Format(
                                ResourceStringCache.LookupString(-1028959359),
                                set));
                    // A nonzero exit code stops at that subcategory, and the earlier ones remain
                    // applied on the server.
                    if (ret != 0)
                    {
                        throw new Win32_ProcessStartupException(ret, null);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the argument for one subcategory. The ChangeOverwrites bit takes precedence and
        /// selects a fixed string. Otherwise the failure slot is filled first and the success slot
        /// second, each with one of two strings depending on its flag.
        /// </summary>
        private static String SetAuditStatus(Guid id, AuditEventOption val)
        {
            String res = null;
            if ((val & AuditEventOption.ChangeOverwrites) > 0)
            {
                res = ResourceStringCache.LookupString(-1028959308);
            }
            else
            {
                res = String.Format(
                    ResourceStringCache.LookupString(-1028959652),
                    ((val & AuditEventOption.AuditFailure) > 0 ? ResourceStringCache.LookupString(-1028959634) : ResourceStringCache.LookupString(-1028959620)),
                    ((val & AuditEventOption.AuditSuccess) > 0 ? ResourceStringCache.LookupString(-1028959634) : ResourceStringCache.LookupString(-1028959620)));

            }
            // The GUID is formatted with a resource-supplied format specifier and combined with
            // the status string.
            return String.Format(ResourceStringCache.LookupString(-1028959727),
                id.ToString(ResourceStringCache.LookupString(-1028959688)),
                res);
        }
    }
}
