/*
 * Turns security descriptors in SDDL form, for Active Directory objects or for file system
 * directories, into readable text that lists each trustee with its Allow/Deny or audit rights. It
 * can also compare two descriptors and report what was removed and what was added. The public
 * ReturnSecurityChangesObject overloads parse the SDDL with the framework security classes, group
 * rules per identity with AddRule, and turn rights into display names with the Process*Rules
 * methods. ProcessChanges then flattens or diffs those names, and BuildSddlString assembles the
 * labelled sections. SIDs and GUIDs are turned into names through LDAP searches and Windows
 * account translation, with results kept in instance and static caches. Each call overwrites
 * shared instance state such as the current server, the current domain and the rule tables, so
 * calls on one instance must not overlap.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.AccessControl;
using System.Collections;
using System.Text;
using System.Security.Principal;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PrivaLio
{
    /// <summary>
    /// Holds a lazily created shared instance plus several static caches. Creating any instance
    /// runs Initialize, which replaces the static domain path, domain root and group caches for
    /// every instance, including the shared one.
    /// </summary>
    public class ADChangeSecure
    {
        #region Private Fields

        /// <summary>
        /// Backing field for GetInstance; it stays null until that property is first read.
        /// </summary>
        private static ADChangeSecure instance;

        /// <summary>
        /// Maps a bare user name to its upper-cased group names, filled by GetUserGroupMembership.
        /// It is static, so all instances share it, but each constructor call replaces it with an
        /// empty dictionary.
        /// </summary>
        private static Dictionary<string, List<string>> userGroupsCache;

        /// <summary>
        /// Maps a lower-cased domain or server name to a SID-to-name dictionary. It is static and
        /// created by the first AddToSidCache rather than by Initialize, so it survives new
        /// instances. Every helper below returns a default value when it is still null.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> sidCache;

        /// <summary>
        /// Maps a domain name to the path returned by AD_Utils.GetDomainParameters;
        /// GetUserGroupMembership uses that path as its search root.
        /// </summary>
        private static Hashtable domainPathCache;

        /// <summary>
        /// Maps a domain name to the root path used by GetNameBySID. After a failed lookup the
        /// entry holds whatever the output variable contained, empty unless it was set, so that
        /// domain is not asked again.
        /// </summary>
        private static Hashtable domainRootCache;

        /// <summary>
        /// Set once GetNameBySID has completed the bulk SID load from the configuration search.
        /// While it is false, every GetNameBySID call that misses the caches enters the domain
        /// loading block again.
        /// </summary>
        private bool sdPropCacheLoaded;

        /// <summary>
        /// determines whether domains are shown in resolved names
        /// </summary>
        private bool showDomainsInResolvedNames;

        /// <summary>
        /// These four fields receive ProcessChanges output during the two-descriptor comparison.
        /// They are reset to empty at the start of every such call, because ProcessChanges appends
        /// to whatever they already hold.
        /// </summary>
        private string removedAccessString;

        private string removedAuditString;

        private string addedAccessString;

        private string addedAuditString;

        /// <summary>
        /// Hold the flattened access and audit text for the single-descriptor overload. They are
        /// cleared before each call for the same reason: ProcessChanges only appends.
        /// </summary>
        private string accessRulesString;

        private string auditRulesString;

        /// <summary>
        /// Owner, audit and access labels are read once in Initialize. They prefix the output
        /// sections, and their presence in an input string marks that string as already converted.
        /// </summary>
        private string ownerLabel;

        private string saclLabel;

        private string daclLabel;

        /// <summary>
        /// Server used as a second SID cache scope and for server-scoped name resolution. It is set
        /// by the ServerName property and overwritten by every ReturnSecurityChangesObject call.
        /// </summary>
        private string currentServerName;

        /// <summary>
        /// Domain used as the lookup scope by ResolveSid and GetNameByGUID. GetNameBySID fills it
        /// when it is still empty.
        /// </summary>
        private string currentDomainName;

        /// <summary>
        /// Each of these tables maps an identity reference to a table keyed by rule type
        /// (AccessControlType or AuditFlags), which holds lists of right names. They are cleared at
        /// the start of each comparison.
        /// </summary>
        private Hashtable oldAccessRules;

        private Hashtable oldAuditRules;

        private Hashtable newAccessRules;

        private Hashtable newAuditRules;

        /// <summary>
        /// Same shape as the old and new tables; the single-descriptor overload uses these two.
        /// </summary>
        private Hashtable accessRules;

        private Hashtable auditRules;

        /// <summary>
        /// Maps the current domain name to the root domain distinguished name, so GetNameByGUID
        /// resolves the forest only once per domain.
        /// </summary>
        private Hashtable rootDomainCache;

        /// <summary>
        /// Maps a right flag to its display name. The ExtendedRight entry holds a list of names
        /// instead of a single name.
        /// </summary>
        private Hashtable directoryRightsNames;

        /// <summary>
        /// Maps a FileSystemRights flag to its display name; the file rule processors use it for
        /// lookups.
        /// </summary>
        private Hashtable fileRightsNames;

        private ArrayList itemList;

        /// <summary>
        /// Containers whose mailbox search failed with one specific COM error code.
        /// GetMailByMailboxGUID skips them on later calls.
        /// </summary>
        private List<string> failedContainers;

        /// <summary>
        /// Maps an attribute GUID to the name found by the schema search.
        /// </summary>
        private Dictionary<string, string> schemaNameCache;

        private Dictionary<string, string> fileCache;

        /// <summary>
        /// Maps a GUID to the name found by the configuration search. GetNameByGUID checks this
        /// cache before the schema cache.
        /// </summary>
        private Dictionary<string, string> containerNameCache;

        /// <summary>
        /// Scratch reference to one domain's SID dictionary inside the SID cache helpers, which set
        /// it back to null after use. Initialize gives it an empty dictionary.
        /// </summary>
        private Dictionary<string, string> currentSidCache;

        /// <summary>
        /// Maps a mailbox GUID to its resolved mail value or to an error text. It is created on
        /// first use.
        /// </summary>
        private Dictionary<Guid, string> mailboxCache;

        /// <summary>
        /// GUIDs whose name lookups missed or failed, each stored with the value 0.
        /// </summary>
        private Dictionary<string, int> unresolvedGuids;

        /// <summary>
        /// Both searchers are created by the first GetNameByGUID call that needs them and then kept
        /// for the life of the instance. They stay bound to the root domain found on that first
        /// call.
        /// </summary>
        private DirectorySearcher schemaSearcher;

        private DirectorySearcher configurationSearcher;

        #endregion

        #region Constructor

        /// <summary>
        /// Every construction runs Initialize, which also reassigns the static caches that other
        /// instances share.
        /// </summary>
        public ADChangeSecure()
        {
            Initialize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns one lazily created instance: it is built on the first read and reused by every
        /// later read. The public constructor can still create separate instances.
        /// </summary>
        public static ADChangeSecure GetInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ADChangeSecure();
                }
                return instance;
            }
        }

        /// <summary>
        /// Write-only. The value lasts only until the next ReturnSecurityChangesObject call, which
        /// assigns its serverName argument to the same field.
        /// </summary>
        public string ServerName
        {
            set
            {
                currentServerName = value;
            }
        }

        /// <summary>
        /// determines whether domains are shown in resolved names
        /// </summary>
        public bool BShowDomainsInResolvedNames
        {
            // Passed to ResolveSID.SIDToAccountName in ResolveSidInDomain. Names already stored in
            // sidCache keep the form they were cached with.
            set { showDomainsInResolvedNames = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method returns string with changes.
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="domainName"></param>
        /// <param name="Sddl"></param>
        /// <param name="changeSec"></param>
        public void ReturnSecurityChangesObject(string serverName, string domainName, string Sddl, ref string strSddl, ChangeSecurityFor changeSec)
        {
            // Forwards with IncludeInherited set to true, so inherited rules are listed together
            // with explicit ones.
            ReturnSecurityChangesObject(serverName, domainName, Sddl, ref strSddl, changeSec, true);
        }

        /// <summary>
        /// This method returns string with changes.
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="domainName"></param>
        /// <param name="Sddl"></param>
        /// <param name="changeSec"></param>
        public void ReturnSecurityChangesObject(string serverName, string domainName, string Sddl, ref string strSddl, ChangeSecurityFor changeSec, Boolean IncludeInherited)
        {
            // Null or empty input returns a fixed lookup text. It is the same value the
            // two-descriptor overload compares against and turns into an empty descriptor.
            if (String.IsNullOrEmpty(Sddl))
            {
                strSddl = StringLookup.hg(284460253);
                return;
            }

            // the string is already in readable form
            if (Sddl.Contains(ownerLabel) ||
                Sddl.Contains(saclLabel) ||
                Sddl.Contains(daclLabel))
            {
                strSddl = Sddl;
                return;
            }

            // ProcessChanges appends to these fields, so they must be emptied first; otherwise the
            // previous call's text would appear in this result.
            auditRulesString = String.Empty;
            accessRulesString = String.Empty;

            // Later name lookups through ResolveSid and GetNameByGUID use these values as their
            // scope.
            currentServerName = serverName;
            currentDomainName = domainName;

            strSddl = String.Empty;

            // in Sddl string characters ':' and ';' are stored as '=' and '*'
            string empty_temp = String.Empty;

            empty_temp = Sddl;
            // For example, a stored value D=(A**FA***BA) becomes D:(A;;FA;;;BA) after both
            // replacements.
            empty_temp = empty_temp.Replace('=', ':');
            empty_temp = empty_temp.Replace('*', ';');

            // The rule tables are instance fields reused across calls, so they are emptied before
            // refilling. AddRule would otherwise throw when it meets an identity that is already
            // present.
            accessRules.Clear();
            auditRules.Clear();

            try
            {
                System.DirectoryServices.ActiveDirectorySecurity ads = null;
                System.Security.AccessControl.DirectorySecurity ds = null;

                // Only one of ads and ds is created, chosen by changeSec, and every later step
                // repeats the same test to pick the matching object. An SDDL that
                // SetSecurityDescriptorSddlForm cannot parse throws and ends in the catch below.
                if (changeSec == ChangeSecurityFor.ADSecurity)
                {
                    ads = new System.DirectoryServices.ActiveDirectorySecurity();
                    ads.SetSecurityDescriptorSddlForm(empty_temp, System.Security.AccessControl.AccessControlSections.All);

                    string sddlString = empty_temp;
                    string OutSddl = ads.GetSecurityDescriptorSddlForm(System.Security.AccessControl.AccessControlSections.All);
                    // Compares the input with the descriptor's own SDDL rendering. Both arguments
                    // are local copies, so the strings used later are not changed by this call.
                    RemoveEqualSections(ref sddlString, ref OutSddl);
                }

                if (changeSec == ChangeSecurityFor.DSecurity)
                {
                    ds = new System.Security.AccessControl.DirectorySecurity();
                    ds.SetSecurityDescriptorSddlForm(empty_temp, System.Security.AccessControl.AccessControlSections.All);

                    string sddlString = empty_temp;
                    string OutSddl = ds.GetSecurityDescriptorSddlForm(System.Security.AccessControl.AccessControlSections.All);
                    RemoveEqualSections(ref sddlString, ref OutSddl);
                }

                System.Security.AccessControl.AuthorizationRuleCollection arc = null;

                if (changeSec == ChangeSecurityFor.ADSecurity)
                {
                    // Rules come back with their identities as SecurityIdentifier. The keys used
                    // by AddRule, and later by ResolveSid, are therefore SID strings.
                    arc = ads.GetAccessRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                }

                if (changeSec == ChangeSecurityFor.DSecurity)
                {
                    arc = ds.GetAccessRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                }

                // ht collects the raw rule objects for each identity. AddRule also places an empty
                // table for the same identity into accessRules, and the Process step then replaces
                // it with right names.
                Hashtable ht = new Hashtable();
                string accessProtectedString = String.Empty;
                string auditProtectedString = String.Empty;

                // When changeSec is not ADSecurity, the ternary reads ds. The text chosen depends
                // only on whether ads exists, which separates the directory wording from the file
                // wording.
                if (changeSec == ChangeSecurityFor.ADSecurity ? ads.AreAccessRulesProtected : ds.AreAccessRulesProtected)
                {
                    accessProtectedString = ads != null ? LocalizedResources.ResourceText013() :
                        LocalizedResources.ResourceText041();
                }

                if (changeSec == ChangeSecurityFor.ADSecurity ? ads.AreAuditRulesProtected : ds.AreAuditRulesProtected)
                {
                    auditProtectedString = ads != null ? LocalizedResources.ResourceText014() :
                        LocalizedResources.ResourceText042();
                }

                // The casts in these loops must match the rule type returned by the security
                // class, so each branch has to agree with the object created above.
                if (changeSec == ChangeSecurityFor.ADSecurity)
                {
                    foreach (ActiveDirectoryAccessRule acr in arc)
                    {
                        AddRule(accessRules, ht, acr, acr.IdentityReference);
                    }
                }

                if (changeSec == ChangeSecurityFor.DSecurity)
                {
                    foreach (FileSystemAccessRule acr in arc)
                    {
                        AddRule(accessRules, ht, acr, acr.IdentityReference);
                    }
                }

                // Turns each identity's raw rules into a table from AccessControlType to right
                // names, stored back into accessRules under the same key.
                if (changeSec == ChangeSecurityFor.ADSecurity)
                {
                    ProcessDirectoryAccessRules(ht, accessRules);
                }

                if (changeSec == ChangeSecurityFor.DSecurity)
                {
                    ProcessFileAccessRules(ht, accessRules);
                }

                arc = null;

                if (changeSec == ChangeSecurityFor.ADSecurity)
                {
                    arc = ads.GetAuditRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                }

                if (changeSec == ChangeSecurityFor.DSecurity)
                {
                    arc = ds.GetAuditRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                }

                // ht is reused for audit rules, so it must be empty; auditRules was already
                // cleared at the start of the call.
                ht.Clear();

                if (changeSec == ChangeSecurityFor.ADSecurity)
                {
                    foreach (ActiveDirectoryAuditRule asr in arc)
                    {
                        AddRule(auditRules, ht, asr, asr.IdentityReference);
                    }
                }

                if (changeSec == ChangeSecurityFor.DSecurity)
                {
                    foreach (FileSystemAuditRule asr in arc)
                    {
                        AddRule(auditRules, ht, asr, asr.IdentityReference);
                    }
                }

                if (changeSec == ChangeSecurityFor.ADSecurity)
                {
                    ProcessDirectoryAuditRules(ht, auditRules);
                }

                if (changeSec == ChangeSecurityFor.DSecurity)
                {
                    ProcessFileAuditRules(ht, auditRules);
                }

                // An empty table as the second argument makes every identity count as removed, so
                // the whole rule set is written out. Both ref arguments refer to the same field,
                // and that field receives the text.
                ProcessChanges(accessRules, new Hashtable(), ref accessRulesString, ref accessRulesString);
                ProcessChanges(auditRules, new Hashtable(), ref auditRulesString, ref auditRulesString);

                // A protection text appears only when the descriptor has protection set.
                // BuildSddlString returns an empty string when there are no rules and no
                // protection text.
                empty_temp = BuildSddlString(accessRulesString, auditRulesString, accessProtectedString, auditProtectedString);

                // get owner and append string
                IdentityReference identityReference = null;

                if (changeSec == ChangeSecurityFor.ADSecurity)
                {
                    identityReference = ads.GetOwner(typeof(System.Security.Principal.SecurityIdentifier));
                }

                if (changeSec == ChangeSecurityFor.DSecurity)
                {
                    identityReference = ds.GetOwner(typeof(System.Security.Principal.SecurityIdentifier));
                }

                // A descriptor without an owner gives a null reference and therefore an empty
                // owner name.
                string owner = identityReference != null ?
                    ResolveSid(identityReference.Value) : String.Empty;

                // With no rule sections, the result is only the owner name without its label.
                // Otherwise the labelled owner section follows the rule sections, joined by the
                // section separator.
                if (String.IsNullOrEmpty(empty_temp))
                {
                    strSddl = strSddl + owner;
                }
                else
                {
                    strSddl = strSddl + empty_temp + StringLookup.hg(284460241) + ownerLabel + StringLookup.hg(284460232) + owner;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including SDDL that does not parse, replaces the result with a
                // prefixed localized error text plus the exception message. The original input is
                // written to the trace.
                strSddl = String.Empty;
                strSddl = StringLookup.hg(284460224) + LocalizedResources.ResourceText082() + ex.Message;
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284460202));
                System.Diagnostics.Trace.TraceError(LocalizedResources.ResourceText082() + ex.Message);
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284460127) + strSddl);
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284460107) + Sddl);
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284460202));
            }
        }

        /// <summary>
        /// This method returns strings with changes.
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="domainName"></param>
        /// <param name="oldSddl"></param>
        /// <param name="newSddl"></param>
        /// <param name="strRemoved"></param>
        /// <param name="strAdded"></param>
        /// <param name="changeSec"></param>
        public void ReturnSecurityChangesObject(string serverName, string domainName, string oldSddl, string newSddl, ref string strRemoved, ref string strAdded, ChangeSecurityFor changeSec)
        {
            // Forwards with IncludeInherited set to true, so inherited rules take part in the
            // comparison.
            ReturnSecurityChangesObject(serverName, domainName, oldSddl, newSddl, ref strRemoved, ref strAdded, changeSec, true);
        }

        public void ReturnSecurityChangesObject(string serverName, string domainName, string oldSddl, string newSddl, ref string strRemoved, ref string strAdded, ChangeSecurityFor changeSec, bool IncludeInherited)
        {
            // Both outputs and the ProcessChanges accumulators start empty, so a return that
            // assigns nothing else yields two empty strings.
            strRemoved = String.Empty;
            strAdded = String.Empty;

            currentServerName = serverName;
            removedAccessString = String.Empty;
            removedAuditString = String.Empty;
            addedAccessString = String.Empty;
            addedAuditString = String.Empty;

            // convert "no permissions" marker into empty string
            string empty_oldSddl = String.Empty;
            string empty_newSddl = StringLookup.hg(284460082);

            oldAccessRules.Clear();
            oldAuditRules.Clear();
            newAccessRules.Clear();
            newAuditRules.Clear();

            // The marker is compared by exact string value. It must therefore match the text the
            // single-descriptor overload produces for empty input; a match becomes an empty string
            // here.
            empty_oldSddl = oldSddl != StringLookup.hg(284460253) ? oldSddl : String.Empty;
            empty_newSddl = newSddl != StringLookup.hg(284460253) ? newSddl : String.Empty;
            currentDomainName = domainName;

            // When both sides are empty or the marker, nothing is compared and both outputs stay
            // empty.
            if (!String.IsNullOrEmpty(empty_newSddl) || !String.IsNullOrEmpty(empty_oldSddl))
            {
                empty_newSddl = empty_newSddl.Replace('=', ':');
                empty_newSddl = empty_newSddl.Replace('*', ';');

                empty_oldSddl = empty_oldSddl.Replace('=', ':');
                empty_oldSddl = empty_oldSddl.Replace('*', ';');

                string sddlOld = empty_oldSddl;
                string sddlNew = empty_newSddl;

                // Works on copies. True means both descriptors hold the same parenthesised entries
                // and the same remaining text in each section, so no differences are reported. On
                // false, the full strings are parsed below, not the stripped copies.
                Boolean sddle = RemoveEqualSections(ref sddlOld, ref sddlNew);

                if (sddle)
                {
                    strRemoved = String.Empty;
                    strAdded = String.Empty;
                    return;
                }

                if (sddle == false)
                {
                    try
                    {
                        System.DirectoryServices.ActiveDirectorySecurity adsOldSDDL = null;
                        System.DirectoryServices.ActiveDirectorySecurity adsNewSDDL = null;

                        System.Security.AccessControl.DirectorySecurity changesOld = null;
                        System.Security.AccessControl.DirectorySecurity changesNew = null;

                        if (changeSec == ChangeSecurityFor.ADSecurity)
                        {
                            adsOldSDDL = new System.DirectoryServices.ActiveDirectorySecurity();
                            adsNewSDDL = new System.DirectoryServices.ActiveDirectorySecurity();

                            // if the sddl can't be parsed the raw strings are returned
                            try
                            {
                                adsOldSDDL.SetSecurityDescriptorSddlForm(empty_oldSddl, System.Security.AccessControl.AccessControlSections.All);
                                adsNewSDDL.SetSecurityDescriptorSddlForm(empty_newSddl, System.Security.AccessControl.AccessControlSections.All);
                            }
                            catch (System.Exception)
                            {
                                strAdded = empty_newSddl;
                                strRemoved = empty_oldSddl;
                                return;
                            }

                            // These round-trip comparisons use local copies only. The rule
                            // extraction below reads adsOldSDDL and adsNewSDDL directly.
                            string sddlNewString = empty_newSddl;
                            string OuteSddl = adsNewSDDL.GetSecurityDescriptorSddlForm(System.Security.AccessControl.AccessControlSections.All);
                            RemoveEqualSections(ref sddlNewString, ref OuteSddl);

                            sddlNewString = empty_oldSddl;
                            OuteSddl = adsOldSDDL.GetSecurityDescriptorSddlForm(System.Security.AccessControl.AccessControlSections.All);
                            RemoveEqualSections(ref sddlNewString, ref OuteSddl);
                        }

                        if (changeSec == ChangeSecurityFor.DSecurity)
                        {
                            // An empty side stays a new DirectorySecurity with no rules and no
                            // owner. Every rule on the other side then shows up as added or
                            // removed.
                            changesOld = new System.Security.AccessControl.DirectorySecurity();
                            changesNew = new System.Security.AccessControl.DirectorySecurity();

                            // set sddl only when they are not empty
                            if (!String.IsNullOrEmpty(empty_oldSddl))
                                changesOld.SetSecurityDescriptorSddlForm(empty_oldSddl);

                            if (!String.IsNullOrEmpty(empty_newSddl))
                                changesNew.SetSecurityDescriptorSddlForm(empty_newSddl);
                        }

                        System.Security.AccessControl.AuthorizationRuleCollection arcOld = null;
                        System.Security.AccessControl.AuthorizationRuleCollection arcNew = null;

                        if (changeSec == ChangeSecurityFor.ADSecurity)
                        {
                            arcOld = adsOldSDDL.GetAccessRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                            arcNew = adsNewSDDL.GetAccessRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                        }

                        if (changeSec == ChangeSecurityFor.DSecurity)
                        {
                            arcOld = changesOld.GetAccessRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                            arcNew = changesNew.GetAccessRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                        }

                        // One raw-rule table per side; AddRule pairs each with the matching old or
                        // new name table.
                        Hashtable htOld = new Hashtable();
                        Hashtable htNew = new Hashtable();

                        string accessProtectStringNew = String.Empty;
                        string auditProtectStringNew = String.Empty;
                        string accessProtectStringOld = String.Empty;
                        string auditProtectStringOld = String.Empty;

                        // if access rules inheritance was changed
                        if ((changeSec == ChangeSecurityFor.ADSecurity ? adsOldSDDL.AreAccessRulesProtected : changesOld.AreAccessRulesProtected) !=
                            (changeSec == ChangeSecurityFor.ADSecurity ? adsNewSDDL.AreAccessRulesProtected : changesNew.AreAccessRulesProtected))
                        {
                            // A protection text is produced only when protection differs between
                            // the descriptors. Which output receives it depends on whether the new
                            // descriptor is protected, and adsNewSDDL being set selects the
                            // directory wording over the file wording.
                            if (changeSec == ChangeSecurityFor.ADSecurity ? adsNewSDDL.AreAccessRulesProtected : changesNew.AreAccessRulesProtected)
                            {
                                accessProtectStringOld = adsNewSDDL != null ? LocalizedResources.ResourceText013() :
                                    LocalizedResources.ResourceText041();
                            }
                            else
                            {
                                accessProtectStringNew = adsNewSDDL != null ? LocalizedResources.ResourceText013() :
                                    LocalizedResources.ResourceText041();
                            }
                        }

                        // if audit rules inheritance was changed
                        if ((changeSec == ChangeSecurityFor.ADSecurity ? adsOldSDDL.AreAuditRulesProtected : changesOld.AreAuditRulesProtected) !=
                            (changeSec == ChangeSecurityFor.ADSecurity ? adsNewSDDL.AreAuditRulesProtected : changesNew.AreAuditRulesProtected))
                        {
                            // Same selection as for access rules, applied to audit protection,
                            // with its own pair of localized texts.
                            if (changeSec == ChangeSecurityFor.ADSecurity ? adsNewSDDL.AreAuditRulesProtected : changesNew.AreAuditRulesProtected)
                            {
                                auditProtectStringOld = adsNewSDDL != null ? LocalizedResources.ResourceText014() :
                                    LocalizedResources.ResourceText042();
                            }
                            else
                            {
                                auditProtectStringNew = adsNewSDDL != null ? LocalizedResources.ResourceText014() :
                                    LocalizedResources.ResourceText042();
                            }
                        }

                        // Old and new rules are grouped separately. An identity present on both
                        // sides therefore becomes a key in both oldAccessRules and newAccessRules,
                        // which is what ProcessChanges compares.
                        if (changeSec == ChangeSecurityFor.ADSecurity)
                        {
                            foreach (ActiveDirectoryAccessRule aceOld in arcOld)
                            {
                                AddRule(oldAccessRules, htOld, aceOld, aceOld.IdentityReference);
                            }

                            foreach (ActiveDirectoryAccessRule aceNew in arcNew)
                            {
                                AddRule(newAccessRules, htNew, aceNew, aceNew.IdentityReference);
                            }
                        }

                        if (changeSec == ChangeSecurityFor.DSecurity)
                        {
                            foreach (FileSystemAccessRule aceOld in arcOld)
                            {
                                AddRule(oldAccessRules, htOld, aceOld, aceOld.IdentityReference);
                            }

                            foreach (FileSystemAccessRule aceNew in arcNew)
                            {
                                AddRule(newAccessRules, htNew, aceNew, aceNew.IdentityReference);
                            }
                        }

                        // Each side is processed on its own; ProcessChanges later compares the
                        // resulting name lists by identity, then by rule type, then by name.
                        if (changeSec == ChangeSecurityFor.ADSecurity)
                        {
                            ProcessDirectoryAccessRules(htOld, oldAccessRules);
                            ProcessDirectoryAccessRules(htNew, newAccessRules);
                        }

                        if (changeSec == ChangeSecurityFor.DSecurity)
                        {
                            ProcessFileAccessRules(htOld, oldAccessRules);
                            ProcessFileAccessRules(htNew, newAccessRules);
                        }

                        arcOld = null;
                        arcNew = null;

                        if (changeSec == ChangeSecurityFor.ADSecurity)
                        {
                            arcOld = adsOldSDDL.GetAuditRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                            arcNew = adsNewSDDL.GetAuditRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                        }

                        if (changeSec == ChangeSecurityFor.DSecurity)
                        {
                            arcOld = changesOld.GetAuditRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                            arcNew = changesNew.GetAuditRules(true, IncludeInherited, typeof(System.Security.Principal.SecurityIdentifier));
                        }

                        // The raw-rule tables are reused for audit rules and must be empty,
                        // because AddRule only creates an entry when the identity is missing.
                        htOld.Clear();
                        htNew.Clear();

                        if (changeSec == ChangeSecurityFor.ADSecurity)
                        {
                            foreach (ActiveDirectoryAuditRule aceOld in arcOld)
                            {
                                AddRule(oldAuditRules, htOld, aceOld, aceOld.IdentityReference);
                            }

                            foreach (ActiveDirectoryAuditRule aceNew in arcNew)
                            {
                                AddRule(newAuditRules, htNew, aceNew, aceNew.IdentityReference);
                            }
                        }

                        if (changeSec == ChangeSecurityFor.DSecurity)
                        {
                            foreach (FileSystemAuditRule aceOld in arcOld)
                            {
                                AddRule(oldAuditRules, htOld, aceOld, aceOld.IdentityReference);
                            }

                            foreach (FileSystemAuditRule aceNew in arcNew)
                            {
                                AddRule(newAuditRules, htNew, aceNew, aceNew.IdentityReference);
                            }
                        }

                        if (changeSec == ChangeSecurityFor.ADSecurity)
                        {
                            ProcessDirectoryAuditRules(htOld, oldAuditRules);
                            ProcessDirectoryAuditRules(htNew, newAuditRules);
                        }

                        if (changeSec == ChangeSecurityFor.DSecurity)
                        {
                            ProcessFileAuditRules(htOld, oldAuditRules);
                            ProcessFileAuditRules(htNew, newAuditRules);
                        }

                        // Fills the removed and added fields by comparing identities, then rule
                        // types, then right names. For example, old Allow names [A, B] against new
                        // Allow names [A] put only B into the removed text for that identity.
                        ProcessChanges(oldAccessRules, newAccessRules, ref removedAccessString, ref addedAccessString);
                        ProcessChanges(oldAuditRules, newAuditRules, ref removedAuditString, ref addedAuditString);

                        // Removed text uses the protection texts held in the Old variables, and
                        // added text uses those held in the New variables.
                        strRemoved = BuildSddlString(removedAccessString, removedAuditString, accessProtectStringOld, auditProtectStringOld);
                        strAdded = BuildSddlString(addedAccessString, addedAuditString, accessProtectStringNew, auditProtectStringNew);

                        // get owner and append string
                        IdentityReference oldOwner = null;
                        IdentityReference newOwner = null;

                        if (changeSec == ChangeSecurityFor.ADSecurity)
                        {
                            oldOwner = adsOldSDDL.GetOwner(typeof(System.Security.Principal.SecurityIdentifier));
                            newOwner = adsNewSDDL.GetOwner(typeof(System.Security.Principal.SecurityIdentifier));
                        }

                        if (changeSec == ChangeSecurityFor.DSecurity)
                        {
                            oldOwner = changesOld.GetOwner(typeof(System.Security.Principal.SecurityIdentifier));
                            newOwner = changesNew.GetOwner(typeof(System.Security.Principal.SecurityIdentifier));
                        }

                        // Owners are compared as resolved names, so two SIDs that resolve to the
                        // same name count as unchanged.
                        string oldOwnerStr = oldOwner != null ? ResolveSid(oldOwner.Value) : String.Empty;
                        string newOwnerStr = newOwner != null ? ResolveSid(newOwner.Value) : String.Empty;

                        // A changed owner appends the labelled old name to the removed text and
                        // the labelled new name to the added text. An empty name is left out, and
                        // the label stands alone when that output was empty.
                        if (newOwnerStr != oldOwnerStr)
                        {
                            if (!String.IsNullOrEmpty(oldOwnerStr))
                            {
                                strRemoved = !String.IsNullOrEmpty(strRemoved) ? strRemoved + StringLookup.hg(284460241) + ownerLabel + StringLookup.hg(284460232) + oldOwnerStr :
                                    ownerLabel + StringLookup.hg(284460232) + oldOwnerStr;
                            }

                            if (!String.IsNullOrEmpty(newOwnerStr))
                            {
                                strAdded = !String.IsNullOrEmpty(strAdded) ? strAdded + StringLookup.hg(284460241) + ownerLabel + StringLookup.hg(284460232) + newOwnerStr :
                                    ownerLabel + StringLookup.hg(284460232) + newOwnerStr;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any failure the removed text is emptied and the added text carries
                        // the error. Both raw inputs are written to the trace.
                        strRemoved = String.Empty;
                        strAdded = StringLookup.hg(284460224) + LocalizedResources.ResourceText082() + ex.Message;
                        System.Diagnostics.Trace.TraceError(StringLookup.hg(284460202));
                        System.Diagnostics.Trace.TraceError(LocalizedResources.ResourceText082() + ex.Message);
                        System.Diagnostics.Trace.TraceError(StringLookup.hg(284460069) + newSddl);
                        System.Diagnostics.Trace.TraceError(StringLookup.hg(284460045) + oldSddl);
                        System.Diagnostics.Trace.TraceError(StringLookup.hg(284460202));
                    }
                }
            }
            return;
        }

        #endregion


        #region Private methods

        /// <summary>
        /// The name tables must exist before FillDirectoryRights and FillFileRights add to them;
        /// both methods also create their table if it is still null.
        /// </summary>
        private void Initialize()
        {
            sdPropCacheLoaded = false;
            showDomainsInResolvedNames = false;
            removedAccessString = String.Empty;
            removedAuditString = String.Empty;
            addedAccessString = String.Empty;
            addedAuditString = String.Empty;
            currentServerName = String.Empty;
            accessRulesString = String.Empty;
            auditRulesString = String.Empty;
            // Labels come from StringLookup once per instance. They are reused for the output
            // sections and for the already-converted check.
            ownerLabel = StringLookup.hg(284460533);
            saclLabel = StringLookup.hg(284460520);
            daclLabel = StringLookup.hg(284460511);

            directoryRightsNames = new Hashtable();
            oldAccessRules = new Hashtable();
            oldAuditRules = new Hashtable();
            newAccessRules = new Hashtable();
            newAuditRules = new Hashtable();
            fileRightsNames = new Hashtable();
            // These static caches are replaced here, so a new instance discards the cached domain
            // paths, domain roots and group lists of every instance; sidCache is not touched.
            domainPathCache = new Hashtable();
            accessRules = new Hashtable();
            auditRules = new Hashtable();
            rootDomainCache = new Hashtable();
            domainRootCache = new Hashtable();
            itemList = new ArrayList();
            unresolvedGuids = new Dictionary<string, int>();
            // Keys compare case-insensitively, so User and user share one entry.
            userGroupsCache = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            // clear resolved domain name
            currentDomainName = String.Empty;

            schemaNameCache = new Dictionary<string, string>();
            fileCache = new Dictionary<string, string>();
            containerNameCache = new Dictionary<string, string>();
            currentSidCache = new Dictionary<string, string>();
            failedContainers = new List<string>();

            FillDirectoryRights();
            FillFileRights();
        }

        /// <summary>
        /// Called once from Initialize. A second call on the same table would throw, because
        /// Hashtable.Add rejects a key that is already present.
        /// </summary>
        private void FillFileRights()
        {
            if (fileRightsNames == null)
                fileRightsNames = new Hashtable();

            // FullControl combines the other flags. For a full-control rule every entry here
            // matches, so all of the names are listed, FullControl's included.
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.FullControl, StringLookup.hg(284460488));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.ExecuteFile, StringLookup.hg(284460469));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.ReadData, StringLookup.hg(284460438));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.ReadAttributes, StringLookup.hg(284460410));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.ReadExtendedAttributes, StringLookup.hg(284460384));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.WriteData, StringLookup.hg(284460353));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.AppendData, StringLookup.hg(284460327));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.WriteAttributes, StringLookup.hg(284460295));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.WriteExtendedAttributes, StringLookup.hg(284460780));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.DeleteSubdirectoriesAndFiles, StringLookup.hg(284460748));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.Delete, StringLookup.hg(284460714));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.ReadPermissions, StringLookup.hg(284460697));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.ChangePermissions, StringLookup.hg(284460678));
            fileRightsNames.Add(System.Security.AccessControl.FileSystemRights.TakeOwnership, StringLookup.hg(284460649));
        }

        /// <summary>
        /// Each key is a single ActiveDirectoryRights flag; the directory processors test a rule
        /// against them one flag at a time.
        /// </summary>
        private void FillDirectoryRights()
        {
            if (directoryRightsNames == null)
                directoryRightsNames = new Hashtable();

            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.Delete, StringLookup.hg(284460714));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.ReadControl, StringLookup.hg(284460628));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.WriteDacl, StringLookup.hg(284460605));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.WriteOwner, StringLookup.hg(284460580));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.CreateChild, StringLookup.hg(284460561));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.DeleteChild, StringLookup.hg(284461046));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.ListChildren, StringLookup.hg(284461015));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.Self, StringLookup.hg(284460995));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.ReadProperty, StringLookup.hg(284460964));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.WriteProperty, StringLookup.hg(284460952));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.DeleteTree, StringLookup.hg(284460943));
            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.ListObject, StringLookup.hg(284460922));

            // The ExtendedRight entry holds this list rather than a string. The processors handle
            // ExtendedRight in their own case, so the default branch, which casts or converts the
            // value, never sees it. Three of these names are picked there by ObjectType.
            ArrayList al = new ArrayList();

            al.Add(StringLookup.hg(284460900));
            al.Add(StringLookup.hg(284460878));
            al.Add(StringLookup.hg(284460844));
            al.Add(StringLookup.hg(284460826));
            al.Add(StringLookup.hg(284460805));
            al.Add(StringLookup.hg(284465392));

            directoryRightsNames.Add(System.DirectoryServices.ActiveDirectoryRights.ExtendedRight, al);
        }

        // add data to appropriate hashtables
        private void AddRule(Hashtable admin,
                Hashtable local, object ar, System.Security.Principal.IdentityReference id)
        {
            // An identity seen for the first time gets an empty rule list in local and an empty
            // name table in admin. The two tables must stay in step, because admin.Add throws if
            // admin already holds the identity. For example, three rules for one SID and one rule
            // for another yield two keys, with lists of three and one.
            if (local.Contains(id) == false)
            {
                local.Add(id, new ArrayList());
                admin.Add(id, new Hashtable());
            }

            // add rights for each identity reference
            ((ArrayList)local[id]).Add(ar);
        }

        // add access rule processing for directory objects
        private void ProcessDirectoryAccessRules(Hashtable adminHs, Hashtable localHs)
        {
            // Resolving every identity here goes through GetNameBySID, which can fill the SID
            // cache before ProcessChanges resolves the same keys again.
            ArrayList id_names = new ArrayList();

            foreach (DictionaryEntry items in adminHs)
            {
                string resolvedIdentity = ResolveSid(items.Key.ToString());
                id_names.Add(resolvedIdentity);
            }

            // adminHs holds the raw rules per identity (AddRule's local table), and localHs holds
            // the name tables. Each identity's entry in localHs is replaced by a fresh table from
            // AccessControlType to right names.
            foreach (DictionaryEntry items in adminHs)
            {
                ActiveDirectoryAccessRule ar;
                Hashtable tmp;

                ArrayList currentRights = (ArrayList)items.Value;
                tmp = new Hashtable();

                foreach (ActiveDirectoryAccessRule o in currentRights)
                {
                    ar = o;

                    // AddRule adds each identity to both tables, so this check only skips rules
                    // whose identity was never added.
                    if (!localHs.Contains(ar.IdentityReference))
                        continue;

                    // Allow and Deny names are kept apart, so a right that is both granted and
                    // denied shows up under both keys.
                    if (!tmp.Contains(ar.AccessControlType))
                    {
                        tmp.Add(ar.AccessControlType, new ArrayList());
                    }

                    // Each key is one flag, so rs is either zero or exactly that flag. A rule
                    // holding both ReadProperty and WriteProperty goes through the property branch
                    // once for each.
                    foreach (DictionaryEntry de in directoryRightsNames)
                    {
                        ActiveDirectoryRights rs = ar.ActiveDirectoryRights & (ActiveDirectoryRights)de.Key;

                        if (rs == 0)
                            continue;

                        // Flags that need object-type handling skip the generic name. Every other
                        // flag adds its table name once per rule type.
                        switch (rs)
                        {
                            case ActiveDirectoryRights.ReadProperty:
                            case ActiveDirectoryRights.WriteProperty:
                            case ActiveDirectoryRights.ExtendedRight:
                                break;

                            default:
                                if (!((ArrayList)tmp[ar.AccessControlType]).Contains(de.Value))
                                    ((ArrayList)tmp[ar.AccessControlType]).Add(de.Value.ToString());
                                break;
                        }

                        // Read and write property rights add a fixed name when ObjectType matches
                        // one lookup value. When the rule carries an object type, they add the
                        // right's name joined to the attribute name from GetNameByGUID. If neither
                        // applies, such a rule adds no name.
                        if (rs == ActiveDirectoryRights.WriteProperty || rs == ActiveDirectoryRights.ReadProperty)
                        {
                            if (rs == ActiveDirectoryRights.WriteProperty && StringLookup.hg(284465382) == ar.ObjectType.ToString() && !((ArrayList)tmp[ar.AccessControlType]).Contains(StringLookup.hg(284465339)))
                                ((ArrayList)tmp[ar.AccessControlType]).Add(StringLookup.hg(284465339));
                            if (rs == ActiveDirectoryRights.ReadProperty && StringLookup.hg(284465382) == ar.ObjectType.ToString() && !((ArrayList)tmp[ar.AccessControlType]).Contains(StringLookup.hg(284465308)))
                                ((ArrayList)tmp[ar.AccessControlType]).Add(StringLookup.hg(284465308));

                            if ((ar.ObjectFlags & ObjectAceFlags.ObjectAceTypePresent)
                                == ObjectAceFlags.ObjectAceTypePresent)
                            {
                                if (rs == ActiveDirectoryRights.WriteProperty)
                                    if (((ArrayList)tmp[ar.AccessControlType]).Contains(StringLookup.hg(284460952) + GetNameByGUID(ar.ObjectType.ToString())) == false)
                                    {
                                        ((ArrayList)tmp[ar.AccessControlType]).Add(StringLookup.hg(284460952) + GetNameByGUID(ar.ObjectType.ToString()));
                                    }

                                if (rs == ActiveDirectoryRights.ReadProperty)
                                    if (((ArrayList)tmp[ar.AccessControlType]).Contains(StringLookup.hg(284460964) + GetNameByGUID(ar.ObjectType.ToString())) == false)
                                    {
                                        ((ArrayList)tmp[ar.AccessControlType]).Add(StringLookup.hg(284460964) + GetNameByGUID(ar.ObjectType.ToString()));
                                    }
                            }
                        }

                        // always process Extended rights
                        if (rs == ActiveDirectoryRights.ExtendedRight)
                        {
                            // Three ObjectType values map to names from the ExtendedRight list in
                            // directoryRightsNames; other values rely on the GUID lookup below.
                            if (StringLookup.hg(284465382) == ar.ObjectType.ToString())
                            {
                                if (!((ArrayList)tmp[ar.AccessControlType]).Contains(StringLookup.hg(284460900)))
                                {
                                    ((ArrayList)tmp[ar.AccessControlType]).Add(StringLookup.hg(284460900));
                                }
                            }
                            else if (StringLookup.hg(284465286) == ar.ObjectType.ToString())
                            {
                                if (!((ArrayList)tmp[ar.AccessControlType]).Contains(StringLookup.hg(284460805)))
                                {
                                    ((ArrayList)tmp[ar.AccessControlType]).Add(StringLookup.hg(284460805));
                                }
                            }
                            else if (StringLookup.hg(284465243) == ar.ObjectType.ToString())
                            {
                                if (!((ArrayList)tmp[ar.AccessControlType]).Contains(StringLookup.hg(284460844)))
                                {
                                    ((ArrayList)tmp[ar.AccessControlType]).Add(StringLookup.hg(284460844));
                                }
                            }

                            // Uses ==, not a bit test, so a rule that also has an inherited object
                            // type set does not get the GUID name here, unlike in the property
                            // branch above.
                            if (ar.ObjectFlags == ObjectAceFlags.ObjectAceTypePresent)
                            {
                                if (((ArrayList)tmp[ar.AccessControlType]).Contains(GetNameByGUID(ar.ObjectType.ToString())) == false)
                                {
                                    ((ArrayList)tmp[ar.AccessControlType]).Add(GetNameByGUID(ar.ObjectType.ToString()));
                                }
                            }
                        }
                    }
                }
                // Assigning a new value for a key is allowed inside this loop because the loop
                // iterates adminHs, a different table.
                localHs[items.Key] = tmp;
            }
        }

        // add audit processing for directory objects
        private void ProcessDirectoryAuditRules(Hashtable adminHs, Hashtable localHs)
        {
            // Same flow as the access version, but names are grouped by the rule's AuditFlags
            // value, so a rule auditing success and one auditing failure are listed under separate
            // keys.
            foreach (DictionaryEntry items in adminHs)
            {
                ArrayList currentRights = (ArrayList)items.Value;
                var tmp = new Hashtable();

                foreach (ActiveDirectoryAuditRule o in currentRights)
                {
                    ActiveDirectoryAuditRule ar = o;

                    if (localHs.Contains(ar.IdentityReference) == false)
                        continue;

                    if (tmp.Contains(ar.AuditFlags) == false)
                    {
                        tmp.Add(ar.AuditFlags, new ArrayList());
                    }

                    foreach (DictionaryEntry de in directoryRightsNames)
                    {
                        // The int casts give the same result as a bitwise AND of the two enum
                        // values.
                        ActiveDirectoryRights rs = (ActiveDirectoryRights)((int)ar.ActiveDirectoryRights & (int)de.Key);

                        if ((int)rs == 0)
                            continue;

                        switch (rs)
                        {
                            case ActiveDirectoryRights.ReadProperty:
                            case ActiveDirectoryRights.WriteProperty:
                            case ActiveDirectoryRights.ExtendedRight:
                                break;

                            default:
                                // The cast to string is reached only for single-name entries,
                                // because ExtendedRight is handled by its own case.
                                if (((ArrayList)tmp[ar.AuditFlags]).Contains(de.Value) == false)
                                {
                                    ((ArrayList)tmp[ar.AuditFlags]).Add((string)de.Value);
                                }
                                break;
                        }

                        if (rs == ActiveDirectoryRights.WriteProperty || rs == ActiveDirectoryRights.ReadProperty)
                        {
                            if (rs == ActiveDirectoryRights.WriteProperty && StringLookup.hg(284465382) == ar.ObjectType.ToString() && !((ArrayList)tmp[ar.AuditFlags]).Contains(StringLookup.hg(284465339)))
                                ((ArrayList)tmp[ar.AuditFlags]).Add(StringLookup.hg(284465339));

                            if (rs == ActiveDirectoryRights.ReadProperty && StringLookup.hg(284465382) == ar.ObjectType.ToString() && !((ArrayList)tmp[ar.AuditFlags]).Contains(StringLookup.hg(284465308)))
                                ((ArrayList)tmp[ar.AuditFlags]).Add(StringLookup.hg(284465308));

                            if ((ar.ObjectFlags & ObjectAceFlags.ObjectAceTypePresent)
                                == ObjectAceFlags.ObjectAceTypePresent)
                            {
                                if (rs == ActiveDirectoryRights.WriteProperty)
                                    if (((ArrayList)tmp[ar.AuditFlags]).Contains(StringLookup.hg(284460952) + GetNameByGUID(ar.ObjectType.ToString())) == false)
                                    {
                                        ((ArrayList)tmp[ar.AuditFlags]).Add(StringLookup.hg(284460952) + GetNameByGUID(ar.ObjectType.ToString()));
                                    }

                                if (rs == ActiveDirectoryRights.ReadProperty)
                                    if (((ArrayList)tmp[ar.AuditFlags]).Contains(StringLookup.hg(284460964) + GetNameByGUID(ar.ObjectType.ToString())) == false)
                                    {
                                        ((ArrayList)tmp[ar.AuditFlags]).Add(StringLookup.hg(284460964) + GetNameByGUID(ar.ObjectType.ToString()));
                                    }
                            }
                        }

                        // always process Extended rights
                        if (rs == ActiveDirectoryRights.ExtendedRight)
                        {
                            if (StringLookup.hg(284465382) == ar.ObjectType.ToString())
                            {
                                if (!((ArrayList)tmp[ar.AuditFlags]).Contains(StringLookup.hg(284460900)))
                                {
                                    ((ArrayList)tmp[ar.AuditFlags]).Add(StringLookup.hg(284460900));
                                }
                            }
                            else if (StringLookup.hg(284465286) == ar.ObjectType.ToString())
                            {
                                if (!((ArrayList)tmp[ar.AuditFlags]).Contains(StringLookup.hg(284460805)))
                                {
                                    ((ArrayList)tmp[ar.AuditFlags]).Add(StringLookup.hg(284460805));
                                }
                            }
                            else if (StringLookup.hg(284465243) == ar.ObjectType.ToString())
                            {
                                if (!((ArrayList)tmp[ar.AuditFlags]).Contains(StringLookup.hg(284460844)))
                                {
                                    ((ArrayList)tmp[ar.AuditFlags]).Add(StringLookup.hg(284460844));
                                }
                            }

                            // Exact flag comparison, as in the access version.
                            if (ar.ObjectFlags == ObjectAceFlags.ObjectAceTypePresent)
                            {
                                if (((ArrayList)tmp[ar.AuditFlags]).Contains(GetNameByGUID(ar.ObjectType.ToString())) == false)
                                {
                                    ((ArrayList)tmp[ar.AuditFlags]).Add(GetNameByGUID(ar.ObjectType.ToString()));
                                }
                            }
                        }
                    }
                }
                localHs[items.Key] = tmp;
            }
        }

        // add access rule processing for file system
        private void ProcessFileAccessRules(Hashtable adminHs, Hashtable localHs)
        {
            Hashtable tmp;

            // Same shape as the directory processors, but the right names come from
            // fileRightsNames and are grouped by AccessControlType. There is no object-type
            // handling.
            foreach (DictionaryEntry items in adminHs)
            {
                ArrayList currentRights = (ArrayList)items.Value;
                tmp = new Hashtable();

                foreach (System.Security.AccessControl.FileSystemAccessRule o in currentRights)
                {
                    System.Security.AccessControl.FileSystemAccessRule ar = o;

                    if (localHs.Contains(ar.IdentityReference) == false)
                        continue;

                    if (tmp.Contains(ar.AccessControlType) == false)
                    {
                        tmp.Add(ar.AccessControlType, new ArrayList());
                    }

                    foreach (DictionaryEntry de in fileRightsNames)
                    {
                        // rs holds the bits of the key that the rule also has, and it is looked up
                        // again so that only exact table entries count. For example, ReadData plus
                        // ReadAttributes against the FullControl key gives a combination not found
                        // in the table, so it is skipped; the ReadData and ReadAttributes keys
                        // each add their own name.
                        System.Security.AccessControl.FileSystemRights rs = ar.FileSystemRights & (System.Security.AccessControl.FileSystemRights)de.Key;

                        if ((int)rs != 0 && fileRightsNames.Contains(rs) &&
                            ((ArrayList)tmp[ar.AccessControlType]).Contains(fileRightsNames[rs]) == false)
                        {
                            ((ArrayList)tmp[ar.AccessControlType]).Add(fileRightsNames[rs]);
                        }
                    }
                }
                localHs[items.Key] = tmp;
            }
        }

        // add audit processing for file system
        private void ProcessFileAuditRules(Hashtable adminHs, Hashtable localHs)
        {
            Hashtable tmp;

            // Audit counterpart of ProcessFileAccessRules, grouped by the rule's AuditFlags value.
            foreach (DictionaryEntry items in adminHs)
            {
                ArrayList currentRights = (ArrayList)items.Value;
                tmp = new Hashtable();

                foreach (System.Security.AccessControl.FileSystemAuditRule o in currentRights)
                {
                    System.Security.AccessControl.FileSystemAuditRule ar = o;

                    if (localHs.Contains(ar.IdentityReference) == false)
                        continue;

                    if (tmp.Contains(ar.AuditFlags) == false)
                    {
                        tmp.Add(ar.AuditFlags, new ArrayList());
                    }

                    foreach (DictionaryEntry de in fileRightsNames)
                    {
                        System.Security.AccessControl.FileSystemRights rs = ar.FileSystemRights & (System.Security.AccessControl.FileSystemRights)de.Key;

                        if ((int)rs != 0 && fileRightsNames.Contains(rs) &&
                            ((ArrayList)tmp[ar.AuditFlags]).Contains(fileRightsNames[rs]) == false)
                        {
                            ((ArrayList)tmp[ar.AuditFlags]).Add(fileRightsNames[rs]);
                        }
                    }
                }
                localHs[items.Key] = tmp;
            }
        }

        //helper method for process changes
        private void ProcessChanges(Hashtable removed, Hashtable added, ref string remStr, ref string addStr)
        {
            // needSemicolon records that the rule-type heading has been written for the current
            // list. It is reset after each list, so each list writes its heading at most once.
            bool needSemicolon = false;

            //process removed strings
            foreach (DictionaryEntry entryRemoved in removed)
            {
                // An identity missing from added is written in full: its resolved name, then each
                // rule type with all its names.
                if (added.Contains(entryRemoved.Key) == false)
                {
                    // The identity text opens with the label separator, the resolved name and an
                    // opening text, and it is closed later with a closing text.
                    remStr = remStr + StringLookup.hg(284460232) + ResolveSid(entryRemoved.Key.ToString()) + StringLookup.hg(284465196);

                    foreach (DictionaryEntry j in ((Hashtable)entryRemoved.Value))
                    {
                        remStr = remStr + j.Key.ToString() + StringLookup.hg(284465191);

                        foreach (string entRig in ((ArrayList)j.Value))
                        {
                            remStr = remStr + entRig + StringLookup.hg(284465182);
                        }

                        // Drops the two characters that follow the last name before the section
                        // separator is appended.
                        remStr = remStr.Remove(remStr.Length - 2, 2);
                        remStr = remStr + StringLookup.hg(284460241);
                    }

                    // If the second-to-last character is a semicolon, the last two characters are
                    // dropped before the identity's closing text is added.
                    if (remStr[remStr.Length - 2] == ';')
                    {
                        remStr = remStr.Remove(remStr.Length - 2, 2);
                    }
                    remStr = remStr + StringLookup.hg(284465169);

                    continue;
                }

                // An identity present on both sides is compared rule type by rule type. Its
                // heading in remTemp is written only if some name differs.
                string remTemp = String.Empty;

                remTemp = StringLookup.hg(284460232) + ResolveSid(entryRemoved.Key.ToString()) + StringLookup.hg(284465196);

                string remStr1 = String.Empty;

                Hashtable subTableRemoved = (Hashtable)entryRemoved.Value;
                Hashtable subTableAdded = (Hashtable)added[entryRemoved.Key];

                foreach (DictionaryEntry subEntryRemoved in subTableRemoved)
                {
                    // A rule type missing on the added side contributes all of its names.
                    if (subTableAdded.Contains(subEntryRemoved.Key) == false)
                    {
                        foreach (string stringRemoved in ((ArrayList)subEntryRemoved.Value))
                        {
                            //add user
                            if (needSemicolon == false)
                            {
                                needSemicolon = true;
                                remStr1 = remStr1 + subEntryRemoved.Key.ToString() + StringLookup.hg(284465191);
                            }
                            //add right
                            remStr1 = remStr1 + stringRemoved + StringLookup.hg(284465182);
                        }

                        if (needSemicolon == true)
                        {
                            remStr1 = remStr1.Remove(remStr1.Length - 2, 2);
                            needSemicolon = false;
                        }
                        continue;
                    }

                    string tempString = String.Empty;

                    ArrayList tempEntryRemoved = (ArrayList)subEntryRemoved.Value;
                    ArrayList tempEntryAdded = (ArrayList)subTableAdded[subEntryRemoved.Key];

                    // Names present under the same type on both sides are skipped, so only the
                    // old-only names remain. For example, old Deny [X, Y] against new Deny [Y]
                    // leaves X.
                    foreach (string tms in tempEntryRemoved)
                    {
                        if (tempEntryAdded.Contains(tms))
                            continue;

                        if (needSemicolon == false)
                        {
                            needSemicolon = true;
                            tempString = tempString + subEntryRemoved.Key.ToString() + StringLookup.hg(284465191);
                        }

                        tempString = tempString + tms + StringLookup.hg(284465182);
                    }

                    if (needSemicolon == true)
                    {
                        tempString = tempString.Remove(tempString.Length - 2, 2);
                        needSemicolon = false;
                    }

                    // The lists for different rule types of one identity are joined with the
                    // section separator.
                    if (String.IsNullOrEmpty(tempString) == false)
                    {
                        if (String.IsNullOrEmpty(remStr1) == false)
                        {
                            remStr1 = remStr1 + StringLookup.hg(284460241) + tempString;
                        }
                        else
                        {
                            remStr1 += tempString;
                        }
                    }
                }

                // When no name differs, the identity is left out entirely.
                if (String.IsNullOrEmpty(remStr1) == false)
                {
                    remStr = remStr + remTemp + remStr1 + StringLookup.hg(284465169);
                }
            }

            //remove separators from both ends of string
            if (String.IsNullOrEmpty(remStr) == false)
            {
                // Drops the first and the last character of the whole removed text.
                remStr = remStr.Remove(0, 1);
                remStr = remStr.Remove(remStr.Length - 1, 1);
            }

            //process added
            needSemicolon = false;

            // Mirror image of the removed pass, with the roles of the two tables swapped.
            foreach (DictionaryEntry items in added)
            {
                if (removed.Contains(items.Key) == false)
                {
                    addStr = addStr + StringLookup.hg(284460232) + ResolveSid(items.Key.ToString()) + StringLookup.hg(284465196);

                    foreach (DictionaryEntry subItems in ((Hashtable)items.Value))
                    {
                        addStr = addStr + subItems.Key.ToString() + StringLookup.hg(284465191);

                        foreach (string str in ((ArrayList)subItems.Value))
                        {
                            addStr = addStr + str + StringLookup.hg(284465182);
                        }

                        addStr = addStr.Remove(addStr.Length - 2, 2);
                        addStr = addStr + StringLookup.hg(284460241);
                    }
                    if (addStr[addStr.Length - 2] == ';')
                    {
                        addStr = addStr.Remove(addStr.Length - 2, 2);
                    }

                    addStr = addStr + StringLookup.hg(284465169);

                    continue;
                }

                string addTemp = String.Empty;
                addTemp = StringLookup.hg(284460232) + ResolveSid(items.Key.ToString()) + StringLookup.hg(284465196);

                string addStr1 = String.Empty;

                Hashtable subTableAdded = (Hashtable)items.Value;
                Hashtable subTableRemoved = (Hashtable)removed[items.Key];

                foreach (DictionaryEntry subEntryAdded in subTableAdded)
                {
                    if (subTableRemoved.Contains(subEntryAdded.Key) == false)
                    {
                        foreach (string stringAdded in ((ArrayList)subEntryAdded.Value))
                        {
                            //add user
                            if (needSemicolon == false)
                            {
                                needSemicolon = true;
                                addStr1 = addStr1 + subEntryAdded.Key.ToString() + StringLookup.hg(284465191);
                            }
                            //add right
                            addStr1 = addStr1 + stringAdded + StringLookup.hg(284465182);
                        }

                        if (needSemicolon == true)
                        {
                            addStr1 = addStr1.Remove(addStr1.Length - 2, 2);
                            needSemicolon = false;
                        }
                        continue;
                    }

                    string tempString = String.Empty;

                    ArrayList tempEntryAdded = (ArrayList)subEntryAdded.Value;
                    ArrayList tempEntryRemoved = (ArrayList)subTableRemoved[subEntryAdded.Key];

                    foreach (string tms in tempEntryAdded)
                    {
                        if (tempEntryRemoved.Contains(tms))
                            continue;

                        if (needSemicolon == false)
                        {
                            needSemicolon = true;
                            tempString = tempString + subEntryAdded.Key.ToString() + StringLookup.hg(284465191);
                        }

                        tempString = tempString + tms + StringLookup.hg(284465182);
                    }

                    if (needSemicolon == true && String.IsNullOrEmpty(tempString) == false)
                    {
                        tempString = tempString.Remove(tempString.Length - 2, 2);
                        needSemicolon = false;
                    }

                    if (String.IsNullOrEmpty(tempString) == false)
                    {
                        if (String.IsNullOrEmpty(addStr1) == false)
                        {
                            addStr1 = addStr1 + StringLookup.hg(284460241) + tempString;
                        }
                        else
                        {
                            addStr1 += tempString;
                        }
                    }
                }

                if (String.IsNullOrEmpty(addStr1) == false)
                {
                    addStr = addStr + addTemp + addStr1 + StringLookup.hg(284465169);
                }
            }

            // The added text is trimmed of whitespace and loses its final character. In the
            // single-descriptor overload remStr and addStr are the same field, so this also
            // applies to the text built by the removed pass.
            if (String.IsNullOrEmpty(addStr) == false)
            {
                addStr = addStr.Trim();
                // delete last separator
                addStr = addStr.Remove(addStr.Length - 1, 1);
            }
        }

        /// <summary>
        /// readStr is the access text and writeStr the audit text. Each section is its label, the
        /// label separator, then the protection text and the rules joined by the section separator;
        /// the access section comes first. For example, access rules alone give daclLabel,
        /// separator, rules, and audit protection alone gives saclLabel, separator, protection
        /// text.
        /// </summary>
        private string BuildSddlString(string readStr, string writeStr, string inhAccess, string inhAudit)
        {
            string readWriteStr = String.Empty;
            string modifiedCommonStr = String.Empty;
            string fullStr = String.Empty;

            if (String.IsNullOrEmpty(readStr) == false || String.IsNullOrEmpty(inhAccess) == false)
            {
                readWriteStr = daclLabel + StringLookup.hg(284460232);
                if (String.IsNullOrEmpty(readStr) == false)
                    readWriteStr += String.IsNullOrEmpty(inhAccess) == false ?
                        inhAccess + StringLookup.hg(284460241) + readStr : readStr;
                else readWriteStr += inhAccess;
            }

            if (String.IsNullOrEmpty(writeStr) == false || String.IsNullOrEmpty(inhAudit) == false)
            {
                modifiedCommonStr = saclLabel + StringLookup.hg(284460232);
                if (String.IsNullOrEmpty(writeStr) == false)
                    modifiedCommonStr += String.IsNullOrEmpty(inhAudit) == false ?
                        inhAudit + StringLookup.hg(284460241) + writeStr : writeStr;
                else modifiedCommonStr += inhAudit;
            }

            // When both sections are present they are joined by the section separator; when
            // neither is present, the result is an empty string.
            if (String.IsNullOrEmpty(readWriteStr) == false || String.IsNullOrEmpty(modifiedCommonStr) == false)
            {
                if (String.IsNullOrEmpty(readWriteStr) == false)
                {
                    fullStr = readWriteStr + (String.IsNullOrEmpty(modifiedCommonStr) == false ?
                        StringLookup.hg(284460241) + modifiedCommonStr : String.Empty);
                }
                else fullStr = modifiedCommonStr;
            }

            return fullStr;
        }

        // removes from compared sddl strings the entries that are present in both of them
        private static Boolean RemoveEqualSections(ref string oldSddl, ref string newSddl)
        {
            // Both empty counts as equal and returns true. Exactly one empty returns false without
            // touching the arguments.
            if (!String.IsNullOrEmpty(oldSddl) || !String.IsNullOrEmpty(newSddl))
            {
                if (!String.IsNullOrEmpty(oldSddl) && !String.IsNullOrEmpty(newSddl))
                {
                    Boolean accessParseFlag = false;
                    Boolean auditParseFlag = false;
                    String accessValueOld = String.Empty;
                    String auditValueOld = String.Empty;
                    String accessValueNew = String.Empty;
                    String auditValueNew = String.Empty;

                    accessParseFlag = ParseSddlSections(oldSddl, ref accessValueOld, ref auditValueOld);

                    // Sections are compared only when both strings split successfully; otherwise
                    // false is returned and the arguments are left unchanged.
                    if (ParseSddlSections(newSddl, ref accessValueNew, ref auditValueNew) & accessParseFlag)
                    {
                        // if compared values equals then set to empty and return true
                        Boolean accessCompareFlag = CompareSections(ref accessValueOld, ref accessValueNew);

                        // Each CompareSections call removes the shared entries from its pair of
                        // sections. After a partial match the arguments hold only the differing
                        // text, the access part followed by the audit part.
                        auditParseFlag = CompareSections(ref auditValueOld, ref auditValueNew);

                        if (accessCompareFlag & auditParseFlag)
                        {
                            oldSddl = String.Empty;
                            newSddl = String.Empty;

                            return true;
                        }

                        oldSddl = accessValueOld + auditValueOld;
                        newSddl = accessValueNew + auditValueNew;
                    }
                }

                return false;
            }

            return true;
        }

        // parse sddl by logical sections
        private static Boolean ParseSddlSections(string sddlString, ref string accessSection, ref string auditSection)
        {
            int indexAuditSection;
            Boolean isParsed = false;

            try
            {
                if (!String.IsNullOrEmpty(sddlString))
                {
                    // A lookup marker splits the string: the text before it is the access part,
                    // and the text from it onward is the audit part. A string without the marker
                    // is all access, and one that starts with it is all audit.
                    if (sddlString.Contains(StringLookup.hg(284465160)))
                    {
                        indexAuditSection = sddlString.IndexOf(StringLookup.hg(284465160));

                        if (indexAuditSection > 0)
                        {
                            accessSection = sddlString.Substring(0, indexAuditSection);
                            auditSection = sddlString.Substring(indexAuditSection, sddlString.Length - indexAuditSection);

                            isParsed = true;
                        }
                        else
                        {
                            // access section absent
                            if (indexAuditSection == 0)
                            {
                                accessSection = String.Empty;
                                auditSection = sddlString;

                                isParsed = true;
                            }
                            else
                            {
                                // if string in wrong format
                                accessSection = String.Empty;
                                auditSection = String.Empty;

                                isParsed = false;
                            }
                        }
                    }
                    else
                    {
                        accessSection = sddlString;
                        auditSection = String.Empty;

                        isParsed = true;
                    }
                }
                else
                {
                    accessSection = String.Empty;
                    auditSection = String.Empty;

                    isParsed = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is traced and reported as a failed parse, with both parts empty.
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284465155) + ex.Message + StringLookup.hg(284465647) + ex.StackTrace);

                accessSection = String.Empty;
                auditSection = String.Empty;

                isParsed = false;
            }
            return isParsed;
        }

        // compare section and in case when they are identical delete all values
        private static Boolean CompareSections(ref string oldSection, ref string newSection)
        {
            // Walks the parenthesised entries of oldSection. Each one also found in newSection is
            // cut from both strings, at its first occurrence in each, and the search restarts at
            // the same position because the following text has shifted left.
            int firstIndex;          // parenthesis index
            int secondIndex;
            string parenthesisValue = String.Empty;
            firstIndex = 0;
            secondIndex = 0;

            while (true)
            {
                string firstValue, secondValue;
                int oldIndex = firstIndex;

                firstIndex = oldSection.IndexOf('(', firstIndex);
                // The closing parenthesis is searched from the previous start position, not from
                // the opening parenthesis just found.
                secondIndex = oldSection.IndexOf(')', oldIndex);
                if ((firstIndex >= 0) && (secondIndex > 0))       // parenthesed section found
                {
                    // For old D:(A;;RP;;;AU)(A;;WP;;;BA) and new D:(A;;RP;;;AU), the first entry
                    // is cut from both, leaving D:(A;;WP;;;BA) and D:. The second entry is not in
                    // new, so the search moves past it, and the loop ends when no parentheses
                    // remain.
                    parenthesisValue = oldSection.Substring(firstIndex, secondIndex - firstIndex + 1);

                    if (newSection.Contains(parenthesisValue))
                    {
                        firstValue = String.Empty;
                        secondValue = String.Empty;

                        firstValue = oldSection.Remove(firstIndex, parenthesisValue.Length);

                        int newIndex = newSection.IndexOf(parenthesisValue);
                        secondValue = newSection.Remove(newIndex, parenthesisValue.Length);

                        oldSection = firstValue;
                        newSection = secondValue;
                        parenthesisValue = String.Empty;
                    }
                    else
                    {
                        // An unmatched entry stays in place, and the search resumes after its
                        // closing parenthesis.
                        firstIndex = secondIndex + 1;
                    }
                }
                else
                    if ((firstIndex == -1) && (secondIndex == -1))
                    break;
            }

            // The leftover text must be identical, including headers and flags outside the
            // parentheses. In the example above, D:(A;;WP;;;BA) and D: differ, so false is
            // returned and both strings keep their leftovers.
            if (oldSection != newSection)
            {
                return false;
            }

            oldSection = String.Empty;
            newSection = String.Empty;

            return true;
        }

        // escapes special characters of a value placed into an LDAP filter
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty input are returned unchanged.
            if (String.IsNullOrEmpty(value))
                return value;

            StringBuilder escaped = new StringBuilder();
            // Backslash, asterisk, both parentheses and the NUL character are each replaced by a
            // backslash and a two-digit hex code, so a*b becomes a\2ab and the value is matched
            // literally by the filter.
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        #endregion

        /// <summary>
        /// this method clears data attached to specified SID.
        /// </summary>
        /// <param name="SID"></param>
        public void RemoveSIDFromCash(string SID)
        {
            // currentSidCache is the empty dictionary from Initialize until a SID cache helper
            // points it at a domain's dictionary and then sets it to null, which is why the null
            // check is needed. sidCache itself is not touched here.
            if (currentSidCache == null || String.IsNullOrEmpty(SID)) return;

            currentSidCache.Remove(SID);
        }


        #region Cache Resolve Methods

        public string GetNameByGUID(string guid)
        {
            bool f1 = false;
            bool f2 = false;
            string rootdomain = String.Empty;

            // The root domain is looked up once per current domain name. GetRootDomainDName
            // returns empty when the forest cannot be reached, and that empty value is cached too.
            if (rootDomainCache.ContainsKey(this.currentDomainName) == false)
            {
                rootdomain = GetRootDomainDName(this.currentDomainName);
                rootDomainCache[this.currentDomainName] = rootdomain;
            }
            else
            {
                rootdomain = rootDomainCache[this.currentDomainName].ToString();
            }

            // search in configuration container
            if (containerNameCache.ContainsKey(guid) == false)
            {
                try
                {
                    // The searcher is created on first use and reused afterwards. It stays bound
                    // to the root domain of that first call even if currentDomainName changes
                    // later.
                    if (this.configurationSearcher == null)
                    {
                        System.DirectoryServices.DirectoryEntry directoryEntry = new System.DirectoryServices.DirectoryEntry(StringLookup.hg(284465627) + rootdomain);
                        this.configurationSearcher = new System.DirectoryServices.DirectorySearcher(directoryEntry);
                    }
                    // The GUID text is escaped before it is placed into the filter.
                    this.configurationSearcher.Filter = StringLookup.hg(284465573) + EscapeLdapFilterValue(guid) + StringLookup.hg(284465558);
                    System.DirectoryServices.SearchResult searchResult = this.configurationSearcher.FindOne();

                    if (searchResult != null)
                    {
                        containerNameCache[guid] = searchResult.Properties[StringLookup.hg(284465550)][0].ToString();
                    }
                    else
                    {
                        f2 = true;
                        // A miss is recorded in unresolvedGuids but not in either name cache, so
                        // the next call for the same GUID queries the directory again.
                        unresolvedGuids[guid] = 0;
                    }
                }
                catch (Exception)
                {
                    if (!unresolvedGuids.ContainsKey(guid))
                    {
                        f2 = true;
                        unresolvedGuids[guid] = 0;
                    }
                }
            }

            // if found in configuration container then return it
            if (containerNameCache.ContainsKey(guid))
            {
                return this.containerNameCache[guid];
            }

            if (this.schemaNameCache.ContainsKey(guid) == false)
            {
                try
                {
                    if (this.schemaSearcher == null)
                    {
                        DirectoryEntry entry = new DirectoryEntry(StringLookup.hg(284465528) + rootdomain);
                        this.schemaSearcher = new DirectorySearcher(entry);
                    }

                    // The schema search matches the GUID in the octet-string form from
                    // AD_Utils.Guid2OctetString rather than the escaped text.
                    this.schemaSearcher.Filter = StringLookup.hg(284465491) + AD_Utils.Guid2OctetString(guid) + StringLookup.hg(284465558);
                    SearchResult searchResult = this.schemaSearcher.FindOne();

                    if (searchResult != null)
                    {
                        this.schemaNameCache[guid] = searchResult.Properties[StringLookup.hg(284465470)][0].ToString();
                    }
                    else
                    {
                        f2 = true;
                        this.unresolvedGuids[guid] = 0;
                    }
                }
                catch (Exception)
                {
                    if (!this.unresolvedGuids.ContainsKey(guid))
                    {
                        f1 = true;
                        this.unresolvedGuids[guid] = 0;
                    }
                }
            }

            if (f1 & f2)
            {
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284465444), guid);
            }

            // Configuration names take precedence over schema names. When neither is found the
            // result is an empty string, which the directory rule processors append as is, alone
            // or after a right name.
            if (this.schemaNameCache.ContainsKey(guid))
            {
                return this.schemaNameCache[guid];
            }

            return String.Empty;
        }


        public string GetMailByMailboxGUID(string guid, string domainName)
        {
            string retVal;
            SearchResult result;
            string cont;

            // new Guid throws for text that is not a GUID, before anything is cached.
            Guid g = new Guid(guid);

            if (this.mailboxCache == null) this.mailboxCache = new Dictionary<Guid, string>();

            // The empty GUID returns a fixed lookup text without any directory search.
            if (g == Guid.Empty)
                return StringLookup.hg(284465896);

            // try to look up guid value in cache
            if (this.mailboxCache.ContainsKey(g) == true)
            {
                return this.mailboxCache[g];
            }

            // The GUID's bytes, in the order Guid.ToByteArray gives them, form the value searched
            // for. root becomes the first search base.
            string octetGuid = GuidToOctetString(g);
            string root = String.Empty;
            string dc = String.Empty;
            AD_Utils.GetDomainParameters(domainName, ref dc, ref root);

            retVal = String.Empty;
            result = FindMailboxUser(octetGuid, root);

            // A match under the domain root is cached and returned at once; the first value of the
            // named property is the answer.
            if (result != null)
            {
                this.mailboxCache.Add(g, (string)result.Properties[StringLookup.hg(284465879)][0]);
                return (string)result.Properties[StringLookup.hg(284465879)][0];
            }

            // Otherwise every entry found by this second search names a container through its
            // property value. Each container is searched in turn until one yields the mailbox
            // user.
            DirectorySearcher mySearcher = new DirectorySearcher(new DirectoryEntry(StringLookup.hg(284465864) + root), StringLookup.hg(284465840));

            foreach (SearchResult result1 in mySearcher.FindAll())
            {
                // Set before the property read, so an error message has a container value even
                // when reading the property throws.
                cont = StringLookup.hg(284465810);
                try
                {
                    cont = result1.Properties[StringLookup.hg(284465794)][0].ToString();

                    if (this.failedContainers.Contains(cont) == true)
                        continue;

                    result = FindMailboxUser(octetGuid, cont);
                    if (result != null)
                    {
                        this.mailboxCache.Add(g, (string)result.Properties[StringLookup.hg(284465879)][0]);
                        return (string)result.Properties[StringLookup.hg(284465879)][0];
                    }
                }
                catch (Exception ex)
                {
                    // Only this one COM error code adds the container to failedContainers, so that
                    // later calls skip it. Other errors are reported, but the container is
                    // searched again next time.
                    if (ex.InnerException is COMException && (ex.InnerException as COMException).ErrorCode == unchecked((int)0x8007203A))
                    {
                        failedContainers.Add(cont);
                        // retVal keeps the first error text only; later errors go to the trace.
                        if (String.IsNullOrEmpty(retVal))
                            retVal = String.Format(LocalizedResources.ResourceText078(), guid, cont, ex.InnerException.Message);
                    }

                    if (String.IsNullOrEmpty(retVal))
                        retVal = String.Format(LocalizedResources.ResourceText078(), guid, cont, ex.Message);

                    System.Diagnostics.Trace.TraceWarning(StringLookup.hg(284465783), guid, cont, ex.ToString());
                }
            }

            // With no match and no error, a not-found text built from the GUID is returned.
            if (String.IsNullOrEmpty(retVal))
            {
                retVal = String.Format(StringLookup.hg(284465727), guid);
            }

            // Error and not-found texts are cached like real results, so the same GUID returns the
            // same text for the life of the instance without another search.
            this.mailboxCache.Add(g, retVal);

            return retVal;
        }

        // Search user with the specified mailbox guid in search root of specific AD domain.
        private static SearchResult FindMailboxUser(string sGUID, string domain)
        {
            // Binds to the given search root and looks for one object with a filter built around
            // the octet GUID string. The searcher and entry are disposed before the result is
            // returned.
            SearchResult retVal;

            DirectoryEntry root = new DirectoryEntry(StringLookup.hg(284465682) + domain);
            DirectorySearcher searcher = new DirectorySearcher(root, StringLookup.hg(284465664) + sGUID + StringLookup.hg(284466134));

            SearchResult result = searcher.FindOne();

            searcher.Dispose();
            root.Dispose();

            retVal = result;

            return retVal;
        }

        private static string GuidToOctetString(System.Guid guid)
        {
            // Each of the 16 bytes from ToByteArray is formatted in order and appended. The first
            // three GUID fields come out byte-reversed, as ToByteArray stores them.
            System.Text.StringBuilder retVal = new System.Text.StringBuilder(50);
            byte[] bGUID = guid.ToByteArray();

            foreach (byte b in bGUID)
            {
                retVal.AppendFormat(StringLookup.hg(284466121), b.ToString(StringLookup.hg(284466114)));
            }

            return retVal.ToString();
        }
        #endregion


        #region Cache UserGroupCollection Methods

        /// <summary>
        /// Get all User Membership
        /// </summary>
        /// <param name="DomainName">Name of Domain</param>
        /// <param name="UserName">UserName</param>
        /// <returns></returns>
        public List<string> GetUserGroupMembership(string DomainName, string UserName)
        {
            List<string> result = new List<string>();
            string domainPath = String.Empty;
            string cName = String.Empty;

            try
            {
                // The domain path is cached in the static domainPathCache, so GetDomainParameters
                // runs once per domain name until a new instance replaces the cache.
                if (domainPathCache.Contains(DomainName) == false)
                {
                    AD_Utils.GetDomainParameters(DomainName, ref cName, ref domainPath);
                    domainPathCache.Add(DomainName, domainPath);
                }
                else
                {
                    domainPath = domainPathCache[DomainName].ToString();
                }

                DirectoryEntry directoryEntry = new DirectoryEntry(StringLookup.hg(284465682) + domainPath);

                string filter = String.Empty;
                string objeClass = StringLookup.hg(284466101);
                string user = String.Empty;

                //strip Domain name from UserName
                string[] tempArr = UserName.Split('\\');

                // A name containing a backslash keeps only the second piece after splitting; a
                // name without one is used as is.
                if (tempArr.Length > 1)
                    user = tempArr[1];
                else if (tempArr.Length == 0)
                    user = String.Empty;
                else
                    user = tempArr[0];

                //if already resolved
                if (userGroupsCache.ContainsKey(user) == true)
                {
                    // The cached list itself is returned, so a caller that changes it also changes
                    // the cache. The key is the bare name only, so equal names from different
                    // domains share one entry.
                    result = userGroupsCache[user];
                    return result;
                }

                // The user name is escaped before it goes into the filter.
                filter = StringLookup.hg(284466085) + objeClass + StringLookup.hg(284466060) + EscapeLdapFilterValue(user) + StringLookup.hg(284466134);
                string[] propToLoad = new string[1] { StringLookup.hg(284466036) };

                // perform search to resolve user groups
                System.DirectoryServices.DirectorySearcher ds = new DirectorySearcher(directoryEntry, filter, propToLoad);
                SearchResult result1 = ds.FindOne();

                if (result1 != null && result1.Properties.Contains(StringLookup.hg(284466021)))
                {
                    foreach (string grPath in result1.Properties[StringLookup.hg(284466021)])
                    {
                        //Get Name of group
                        string groupName = String.Empty;

                        // Values that start with one of two lookup prefixes and contain a third
                        // lookup text are cut to their first comma-separated part, minus that
                        // part's first three characters. Other values are kept whole.
                        if ((grPath.StartsWith(StringLookup.hg(284466010)) ||
                            grPath.StartsWith(StringLookup.hg(284465996))) &&
                            grPath.Contains(StringLookup.hg(284465990)))
                        {
                            groupName = grPath.Split(',')[0].Remove(0, 3);
                        }
                        else
                        {
                            groupName = grPath;
                        }

                        //We put to upper case, because comparison method may care about case.
                        result.Add(groupName.ToUpper());
                    }
                }

                // Even an empty result is cached, so a user without groups is not searched again.
                userGroupsCache[user] = result;
            }
            catch (System.Exception)
            {
                // Any failure returns a new empty list and caches nothing, so the next call tries
                // again.
                return new List<string>();
            }

            return result;
        }

        #endregion


        #region Methods for Resolve SIDs

        /// <summary>
        /// Uses Forest.GetCurrentForest and reads one property of the root domain entry; any error
        /// gives an empty string.
        /// </summary>
        [Obsolete("use method GetRootDomainDName(String)")]
        public static string GetRootDomainDName()
        {
            string dcParam = String.Empty;

            try
            {
                dcParam = Forest.GetCurrentForest().RootDomain.GetDirectoryEntry().Properties[StringLookup.hg(284465982)][0].ToString();
            }
            catch { }
            return dcParam;
        }


        /// <summary>
        /// Searches the whole subtree under the given path with the SID filter and returns the
        /// first non-empty value of the name property among the results. When there is no match, or
        /// only empty names, the SID is returned unchanged. Exceptions are not caught here.
        /// </summary>
        public static string GetUserBySID(string DNdistName, string sid)
        {
            DirectoryEntry root = new DirectoryEntry(StringLookup.hg(284465682) + DNdistName);
            DirectorySearcher searcher = new DirectorySearcher(root);
            searcher.Filter = String.Format(StringLookup.hg(284465958), EscapeLdapFilterValue(sid));

            searcher.SearchScope = SearchScope.Subtree;
            SearchResultCollection rColl = searcher.FindAll();

            foreach (SearchResult result in rColl)
            {
                if (!result.Properties.Contains(StringLookup.hg(284465932)))
                    continue;
                // The properties are read from a fresh DirectoryEntry for each result rather than
                // from the search result.
                PropertyCollection props = result.GetDirectoryEntry().Properties;

                byte[] bSid = (byte[])props[StringLookup.hg(284465932)].Value;

                // An empty binary value is skipped; otherwise it is read as a SecurityIdentifier
                // starting at offset 0.
                if (bSid.Length == 0)
                    continue;
                SecurityIdentifier sidd = new SecurityIdentifier(bSid, 0);
                string ws = sidd.Value;

                string userName = props.Contains(StringLookup.hg(284466428)) ? props[StringLookup.hg(284466428)].Value.ToString() : String.Empty;

                if (String.IsNullOrEmpty(userName) == false)
                    return userName;
            }
            return sid;
        }

        /// <summary>
        /// Resolves the forest through GetForestByDomain and reads a property of its root domain.
        /// Any error gives an empty string, while the Ex variant below lets the exception reach the
        /// caller.
        /// </summary>
        public static string GetRootDomainDName(string domain_name)
        {
            string dcParam = String.Empty;

            try
            {
                dcParam = GetForestByDomain(domain_name).RootDomain.GetDirectoryEntry().Properties[StringLookup.hg(284465982)][0].ToString();
            }
            catch { }
            return dcParam;
        }

        public static string GetRootDomainDNameEx(string domain_name)
        {
            return GetForestByDomain(domain_name).RootDomain.GetDirectoryEntry().Properties[StringLookup.hg(284465982)][0].ToString();
        }

        /// <summary>
        /// Refreshes one property of the current forest's root domain entry, reads its first value
        /// and drops the last character; any error gives an empty string.
        /// </summary>
        [Obsolete("use method GetRootDomainCName(String)")]
        public static string GetRootDomainCName()
        {
            DirectoryEntry rootDE;
            string cnParam = String.Empty;

            try
            {
                rootDE = Forest.GetCurrentForest().RootDomain.GetDirectoryEntry();
                rootDE.RefreshCache(new string[1] { StringLookup.hg(284466411) });
                String cname = rootDE.Properties[StringLookup.hg(284466411)][0].ToString();
                cnParam = cname.Remove(cname.Length - 1);
            }
            catch { }
            return cnParam;
        }

        /// <summary>
        /// Same steps as the overload above, but for the forest of the named domain.
        /// </summary>
        public static string GetRootDomainCName(string domain_name)
        {
            DirectoryEntry rootDE;
            string cnParam = String.Empty;

            try
            {
                rootDE = GetForestByDomain(domain_name).RootDomain.GetDirectoryEntry();
                rootDE.RefreshCache(new string[1] { StringLookup.hg(284466411) });
                String cname = rootDE.Properties[StringLookup.hg(284466411)][0].ToString();
                cnParam = cname.Remove(cname.Length - 1);
            }
            catch (Exception)
            {
            }
            return cnParam;
        }

        /// <summary>
        /// Same as GetRootDomainCName(string), except that exceptions reach the caller and no empty
        /// fallback is returned.
        /// </summary>
        public static string GetRootDomainCNameEx(string domain_name)
        {
            DirectoryEntry rootDE;
            string cnParam = String.Empty;

            rootDE = GetForestByDomain(domain_name).RootDomain.GetDirectoryEntry();
            rootDE.RefreshCache(new string[1] { StringLookup.hg(284466411) });
            String cname = rootDE.Properties[StringLookup.hg(284466411)][0].ToString();
            cnParam = cname.Remove(cname.Length - 1);

            return cnParam;
        }

        /// <summary>
        /// Domain.GetDomain with a domain context contacts the named domain, so an unknown or
        /// unreachable name throws.
        /// </summary>
        public static Forest GetForestByDomain(string domain)
        {
            DirectoryContextType dt = DirectoryContextType.Domain;
            string sPath = domain;

            return Domain.GetDomain(new DirectoryContext(dt, sPath)).Forest;
        }

        /// <summary>
        /// Errors are rethrown unchanged, so callers must handle an unreachable domain.
        /// </summary>
        public static string GetRootDomainName(string domain_name)
        {
            string domainName = String.Empty;

            try
            {
                domainName = GetForestByDomain(domain_name).RootDomain.Name;
            }
            catch (Exception)
            {
                throw;
            }
            return domainName;
        }

        public static String GetRootDomainDNameFromProperty(string domainName)
        {
            String RootDomainDN;
            RootDomainDN = GetRootDSEPropertyStringValue(domainName, StringLookup.hg(284466391));
            return RootDomainDN;
        }

        /// <summary>
        /// Binds to a path built from the domain name and reads one property as a string. A missing
        /// property or any error gives an empty string.
        /// </summary>
        public static String GetRootDSEPropertyStringValue(string domainName, string propertyName)
        {
            DirectoryEntry rootDSE = new DirectoryEntry(StringLookup.hg(284465682) + domainName + StringLookup.hg(284466357));
            try
            {
                if (rootDSE.Properties.Contains(propertyName))
                {
                    String result = rootDSE.Properties[propertyName].Value.ToString();
                    return result;
                }
            }
            catch
            {
            }
            return String.Empty;
        }

        #endregion Methods for Resolve

        #region SIDs resolve


        /// <summary>
        /// Every SID lookup for rule and owner text goes through here, scoped to the domain set by
        /// the current ReturnSecurityChangesObject call.
        /// </summary>
        private string ResolveSid(string sid)
        {
            string tempsid = sid;

            return GetNameBySID(tempsid, this.currentDomainName);
        }

        /// <summary>
        ///  Resolves SID in the specified domain and caches the result.
        /// </summary>
        /// <param name="sid"> objectID </param>
        /// <param name="domain"> domain name </param>
        private string ResolveSidInDomain(string sid, string domain, Dictionary<string, Dictionary<string, string>> pSddlCache)
        {
            // A result equal to the SID means no name was found. Only a real name is cached, under
            // the server or domain passed in, and an existing entry is not overwritten.
            string username = ResolveSID.SIDToAccountName(domain, sid, showDomainsInResolvedNames);
            if (username != sid)
            {
                if (!ContainsInSidCache(domain, sid))
                    AddToSidCache(domain, sid, username);
                return username;
            }
            return sid;
        }


        /// <summary>
        /// Tries, in order: the SID cache for the domain, the cache for the current server, a bulk
        /// load from a configuration search, the domain cache again, server-scoped resolution, a
        /// search under the domain root, and finally Windows account translation.
        /// </summary>
        public string GetNameBySID(string sid, string domainName)
        {
            TraceHelper.TraceInformation(TraceLevel.Verbose,
                string.Format(StringLookup.hg(284466346), sid, domainName));

            if (string.IsNullOrEmpty(this.currentDomainName))
                this.currentDomainName = domainName;

            // Text that does not start with the lookup prefix is treated as not a SID and returned
            // unchanged, so already-readable names pass straight through.
            if (!sid.StartsWith(StringLookup.hg(284466301), StringComparison.OrdinalIgnoreCase))
            {
                TraceHelper.TraceInformation(TraceLevel.Verbose, string.Format(StringLookup.hg(284466292), sid));
                return sid;
            }

            if ((domainName != null) && (ContainsInSidCache(domainName, sid)))
            {
                TraceHelper.TraceInformation(TraceLevel.Verbose, string.Format(StringLookup.hg(284466247), sid));
                return GetFromSidCache(domainName, sid);
            }

            if (!string.IsNullOrEmpty(this.currentServerName) && ContainsInSidCache(this.currentServerName, sid))
            {
                TraceHelper.TraceInformation(TraceLevel.Verbose, string.Format(StringLookup.hg(284466247), sid));
                return GetFromSidCache(this.currentServerName, sid);
            }

            string tempDomainParam = string.Empty;
            string cache;
            bool flagResolved;
            System.Security.Principal.IdentityReference tempuser;

            cache = String.Empty;
            flagResolved = true;

            // The loading block runs while no bulk load has succeeded in this instance, or when
            // the domain has no cached root. The cache variable is filled only inside this block,
            // so when the block is skipped the search under the domain root further down does not
            // run.
            if (!this.sdPropCacheLoaded || domainName == null || domainRootCache.ContainsKey(domainName) == false)
            {
                // An empty domain falls back to the user's domain. If that equals the current
                // server name, compared case-insensitively, the domain lookups are skipped.
                if (string.IsNullOrEmpty(domainName))
                {
                    domainName = System.Environment.UserDomainName;

                    // initialize default resolve scope as current domain
                    if (string.IsNullOrEmpty(this.currentDomainName))
                        this.currentDomainName = System.Environment.UserDomainName;

                    if (domainName.ToLower() == this.currentServerName.ToLower())
                        flagResolved = false;
                    else flagResolved = true;
                }

                if (flagResolved)
                {
                    //try to get domain info from cache
                    if (domainRootCache.ContainsKey(domainName))
                    {
                        cache = domainRootCache[domainName].ToString();
                    }
                    //if not in cache, get domain info
                    else
                    {
                        try
                        {
                            // A failed lookup still stores the current value of cache, empty
                            // unless GetDomainParameters set it, so this domain is not asked
                            // again.
                            AD_Utils.GetDomainParameters(domainName, ref tempDomainParam, ref cache);
                        }
                        catch (Exception)
                        {
                            flagResolved = false;
                        }
                        domainRootCache[domainName] = cache;
                    }
                }

                if (!String.IsNullOrEmpty(cache))
                {
                    try
                    {
                        //form the path to configuration container
                        string configurationContext = StringLookup.hg(284466211) + cache;

                        // The search runs under a path built from a lookup prefix and the domain
                        // root, with a server time limit of two hours.
                        System.DirectoryServices.DirectorySearcher sdpropsearcher = new DirectorySearcher(new DirectoryEntry(StringLookup.hg(284465682) + configurationContext));

                        sdpropsearcher.Filter = String.Format(StringLookup.hg(284466189));
                        sdpropsearcher.ServerTimeLimit = new System.TimeSpan(2, 0, 0);

                        // Every result that has the binary SID property adds its SID string and
                        // name to the domain's cache. AddToSidCache rejects empty names and never
                        // overwrites an existing entry.
                        foreach (System.DirectoryServices.SearchResult sr in sdpropsearcher.FindAll())
                        {
                            if (sr.Properties.Contains(StringLookup.hg(284465932)))
                            {
                                PropertyCollection props = sr.GetDirectoryEntry().Properties;
                                byte[] bSid = (byte[])props[StringLookup.hg(284465932)].Value;
                                if (bSid.Length > 0)
                                {
                                    string sidValue = new SecurityIdentifier(bSid, 0).Value;

                                    string userName = props.Contains(StringLookup.hg(284465794)) ? props[StringLookup.hg(284465794)].Value.ToString() : String.Empty;

                                    if (!ContainsInSidCache(domainName, sidValue))
                                        AddToSidCache(domainName, sidValue, userName);
                                }
                            }
                        }

                        // Set only after a complete load. From then on this block runs only for
                        // domains not yet in domainRootCache.
                        this.sdPropCacheLoaded = true;
                    }
                    catch (Exception ex)
                    {
                        if (TraceHelper.TraceLevel == TraceLevel.Verbose)
                            System.Diagnostics.Trace.TraceWarning(string.Format(StringLookup.hg(284466681), sid, ex.Message));

                        // A failed load returns the SID unresolved without trying the remaining
                        // steps.
                        return sid;
                    }
                }
            }

            if (this.ContainsInSidCache(domainName, sid))
            {
                TraceHelper.TraceInformation(TraceLevel.Verbose, string.Format(StringLookup.hg(284466247), sid));
                return this.GetFromSidCache(domainName, sid);
            }

            // try resolve SID within scope of the server
            if (!string.IsNullOrEmpty(this.currentServerName))
            {
                string resolveSID;
                try
                {
                    // ResolveSidInDomain caches a found name under the server name, where the
                    // server-cache check at the top finds it on later calls.
                    resolveSID = ResolveSidInDomain(sid, this.currentServerName, sidCache);
                    if (!sid.Equals(resolveSID))
                    {
                        TraceHelper.TraceInformation(TraceLevel.Verbose, string.Format(StringLookup.hg(284466642), resolveSID));
                        return resolveSID;
                    }
                }
                catch (Exception) { }
            }

            if (!String.IsNullOrEmpty(cache))
            {
                // An exception from this search is not caught in this method. A found name only
                // updates an existing cache entry; it never adds a new one.
                string result = ADChangeSecure.GetUserBySID(cache, sid);
                if (!result.Equals(sid, StringComparison.OrdinalIgnoreCase))
                {
                    if (this.ContainsInSidCache(domainName, sid) == true)
                        this.UpdateSidCache(domainName, sid, result);
                    TraceHelper.TraceInformation(TraceLevel.Verbose, string.Format(StringLookup.hg(284466585), result));
                    return result;
                }
            }

            try
            {
                // Translate throws when the SID cannot be mapped to an account. A name that is
                // found is cached under domainName.
                tempuser = new System.Security.Principal.SecurityIdentifier(sid).Translate(typeof(System.Security.Principal.NTAccount));

                if (this.ContainsInSidCache(domainName, sid) == false)
                    this.AddToSidCache(domainName, sid, tempuser.Value);

                TraceHelper.TraceInformation(TraceLevel.Verbose, string.Format(StringLookup.hg(284466517), tempuser.Value));

                return tempuser.Value;
            }
            catch (Exception ex)
            {
                if (TraceHelper.TraceLevel == TraceLevel.Verbose)
                    System.Diagnostics.Trace.TraceWarning(string.Format(StringLookup.hg(284466483), sid, domainName, ex.Message));

                // After a failure the SID is cached as its own name. Later calls then return it
                // from the cache check at the top without repeating these lookups.
                if (this.ContainsInSidCache(domainName, sid) == false)
                    this.AddToSidCache(domainName, sid, sid);
            }
            return sid;
        }

        /// <summary>
        /// Updates name of an existing entry in SID cache.
        /// </summary>
        /// <param name="domainName">domain name for context</param>
        /// <param name="sid">sid</param>
        /// <param name="userName"> resolved name </param>
        /// <returns>whether the entry was updated</returns>
        private bool UpdateSidCache(string domainName, string sid, string userName)
        {
            // Returns false without changes for an empty SID, a null domain, a missing cache,
            // non-SID text, an unknown domain or an unknown SID; only an existing entry is
            // replaced. Domain keys are lower-cased here and in every other SID cache helper.
            try
            {
                if (string.IsNullOrEmpty(sid) || domainName == null || sidCache == null)
                    return false;
                if (!sid.StartsWith(StringLookup.hg(284466301), StringComparison.OrdinalIgnoreCase))
                    return false;

                //check that domain exists
                if (sidCache.ContainsKey(domainName.ToLower()))
                {
                    //check that domain have cache
                    if (sidCache[domainName.ToLower()] != null)
                    {
                        // currentSidCache serves as a scratch reference to the domain's
                        // dictionary. It is reset to null after a successful update, but on the
                        // not-found path it keeps pointing at that dictionary.
                        this.currentSidCache = sidCache[domainName.ToLower()];
                        if (this.currentSidCache.ContainsKey(sid))
                        {
                            this.currentSidCache[sid] = userName;
                            this.currentSidCache = null;
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284466938) + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string for every miss or invalid input. Callers therefore check
        /// ContainsInSidCache first to tell a miss from a stored value.
        /// </summary>
        private string GetFromSidCache(string domainName, string sid)
        {
            try
            {
                if (string.IsNullOrEmpty(sid) || domainName == null || sidCache == null)
                    return String.Empty;

                if (!sid.StartsWith(StringLookup.hg(284466301), StringComparison.OrdinalIgnoreCase))
                    return String.Empty;

                if (sidCache.ContainsKey(domainName.ToLower()))
                {
                    if (sidCache[domainName.ToLower()] != null)
                    {
                        string result = String.Empty;
                        // currentSidCache points at the domain's dictionary only while the value
                        // is read, and it is set back to null before this branch returns.
                        this.currentSidCache = sidCache[domainName.ToLower()];
                        if (this.currentSidCache.ContainsKey(sid))
                        {
                            result = this.currentSidCache[sid];
                        }
                        this.currentSidCache = null;
                        return result;
                    }
                    return String.Empty;
                }
                return String.Empty;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284466880) + ex.ToString());
                return String.Empty;
            }
        }

        /// <summary>
        /// A pure lookup: it lower-cases the domain key, requires the SID prefix, and turns any
        /// exception into a traced false. SID keys themselves are compared case-sensitively.
        /// </summary>
        private bool ContainsInSidCache(string domainName, string sid)
        {
            try
            {
                if (string.IsNullOrEmpty(sid) || domainName == null || sidCache == null)
                {
                    return false;
                }

                if (!sid.StartsWith(StringLookup.hg(284466301), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                //check that domain exists
                if (sidCache.ContainsKey(domainName.ToLower()))
                {
                    //check that domain have cache
                    if (sidCache[domainName.ToLower()] != null)
                    {
                        if (sidCache[domainName.ToLower()].ContainsKey(sid))
                        {
                            //already exists in cache
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284466833) + ex.ToString());
                return false;
            }
            return false;
        }

        /// <summary>
        /// Creates sidCache and the domain's dictionary on demand. An existing SID is never
        /// overwritten and returns false, and empty names are rejected. For example, adding a SID
        /// under DomainA and then another under domaina puts both into the same dictionary.
        /// </summary>
        private bool AddToSidCache(string domainName, string sid, string userName)
        {
            try
            {
                if (String.IsNullOrEmpty(sid) || domainName == null || String.IsNullOrEmpty(userName))
                    return false;

                if (!sid.StartsWith(StringLookup.hg(284466301), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                if (sidCache == null)
                {
                    sidCache = new Dictionary<string, Dictionary<string, string>>();
                }

                //check that domain exists
                if (sidCache.ContainsKey(domainName.ToLower()))
                {
                    //check that domain have cache
                    if (sidCache[domainName.ToLower()] != null)
                    {
                        if (!sidCache[domainName.ToLower()].ContainsKey(sid))
                        {
                            sidCache[domainName.ToLower()].Add(sid, userName);
                            return true;
                        }
                        return false; // rewriting is not desired.
                    }
                    else
                    {
                        // A domain key that maps to a null dictionary gets a new one before the
                        // SID is added.
                        sidCache[domainName.ToLower()] = new Dictionary<string, string>();
                        sidCache[domainName.ToLower()].Add(sid, userName);
                        return true;
                    }
                }
                else
                {
                    //no info about this domain
                    sidCache.Add(domainName.ToLower(), new Dictionary<string, string>());
                    sidCache[domainName.ToLower()].Add(sid, userName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284466793) + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Removes one SID from a domain's dictionary and returns whether it was there.
        /// tempSidCache is this same object, so the assignment sets this instance's
        /// currentSidCache, which is cleared again afterwards.
        /// </summary>
        private bool RemoveFromSidCache(string domainName, string sid)
        {
            try
            {
                if (string.IsNullOrEmpty(sid) || domainName == null || sidCache == null)
                {
                    return false;
                }

                if (!sid.StartsWith(StringLookup.hg(284466301), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                //check that domain exists
                if (sidCache.ContainsKey(domainName.ToLower()))
                {
                    //check that domain have cache
                    if (sidCache[domainName.ToLower()] != null)
                    {
                        ADChangeSecure tempSidCache = this;

                        tempSidCache.currentSidCache = sidCache[domainName.ToLower()];
                        bool result = currentSidCache.Remove(sid);
                        currentSidCache = null;

                        return result;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284466752) + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Drops a domain's whole dictionary. Because sidCache is static, this affects every
        /// instance.
        /// </summary>
        private bool RemoveDomainFromSidCache(string domainName)
        {
            try
            {
                if (domainName == null || sidCache == null)
                {
                    return false;
                }

                //check that domain exists
                if (sidCache.ContainsKey(domainName.ToLower()))
                {
                    return sidCache.Remove(domainName.ToLower());
                }
                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(StringLookup.hg(284466711) + ex.ToString());
                return false;
            }
        }
        #endregion
    }
}
