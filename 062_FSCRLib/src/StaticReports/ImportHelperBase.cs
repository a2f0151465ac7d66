/*
 * Converts file-system objects from a snapshot into configuration-report object values. Property
 * strings are normalized, owner and group SIDs are resolved to logon names, and DACL and SACL
 * entry lists are built and cached per node and SDDL string. Derived importers must call
 * InitAclProcessor to create the two ACL caches before any conversion that processes DACLs or
 * SACLs, and may call ClearAclProcessor to empty them between runs. ConvertToSecurityNames turns
 * account data into a list of security names with duplicate SIDs removed. The obsolete conversion
 * expands ACLs rule by rule here, while ConvertFSObjToObjectValue2 hands expansion to the
 * processor's ExpandDacl2 and ExpandSacl2 and can prefix the SDDL with a marker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.DirectoryServices;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using FSCRLib.EventAnalysis.Analysis;
using FSCRLib.EventAnalysis.Locales;
using FSCRLib.ServerAnalysis;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.Streams.Util;
using FSCRLib.UFunctions;
using FSCRLib.EventAnalysis.Filters;
using NativeMethods=FSCRLib.EventAnalysis.Native.NativeMethods;
using sessioninterfaces.SRSConfigurationReporting;
using objectanalyseslib.Util;

namespace FSCRLib.StaticReports
{
    /// <summary>
    /// Abstract base holding the ACL processor, caches, listeners and SID resolver shared by
    /// concrete importers; disposing it releases the ACL processor.
    /// </summary>
    public abstract class ImportHelperBase : IDisposable
    {
        #region private_fields

        /// <summary>
        /// Fallback used by Resolve when a SID is not found in the supplied account table or has no
        /// account domain.
        /// </summary>
        private readonly SidResolver sidResolver = new SidResolver();
        /// <summary>
        /// Expands descriptors into effective entries. Dispose and InitAclProcessor dispose it; its
        /// debug flag is copied from enableS4uDebugMode.
        /// </summary>
        private AclProcessor aclProcessor;
        /// <summary>
        /// Keyed by node plus the access SDDL string, so objects with identical descriptors on the
        /// same node reuse one computed entry list instead of expanding again.
        /// </summary>
        private AclListCache daclCache;
        /// <summary>
        /// Same as daclCache but keyed by the audit SDDL string; both caches are replaced in
        /// InitAclProcessor with the capacity passed there.
        /// </summary>
        private AclListCache saclCache;
        private SnapshotDatabaseManager databaseManager;

        #endregion

        #region protected_fields

        /// <summary>
        /// Used only to render the attributes property as text after its hex value is cast to
        /// FileAttributes.
        /// </summary>
        protected TypeConverter conv = TypeDescriptor.GetConverter(typeof(LocalizableNativeFileAttributes));

        #endregion

        #region constants

        /// <summary>
        /// Default capacity for each ACL cache, held in securityCacheSize until a subclass changes
        /// ObjSecurityCacheSize.
        /// </summary>
        public const int DefaultObjSecurityCacheSize = 100000;

        #endregion

        #region ctors
        protected ImportHelperBase(SnapshotDatabaseManager manager)
        {
            databaseManager = manager;
        }
        #endregion

        #region public_props

        /// <summary>
        /// Database manager passed in by the derived class; the setter allows replacing it after
        /// construction.
        /// </summary>
        public SnapshotDatabaseManager Manager
        { get { return databaseManager; } set { databaseManager = value; } }

        #endregion

        #region protected_props

        /// <summary>
        /// Stored here and pushed onto the ACL processor in InitAclProcessor, so changing it
        /// afterwards does not reach an already initialized processor.
        /// </summary>
        private bool enableS4uDebugMode;
        private int securityCacheSize = DefaultObjSecurityCacheSize;

        protected int ObjSecurityCacheSize
        { get { return securityCacheSize; } set { securityCacheSize = value; } }

        #endregion

        public bool EnableS4uDebugMode { get { return enableS4uDebugMode; } set { enableS4uDebugMode = value; } }

        #region listeners

        /// <summary>
        /// Listeners are only added here, never removed; subclasses read them through Listeners.
        /// </summary>
        private readonly Collection<IObjectImportListener> listeners = new Collection<IObjectImportListener>();

        public void AddListener(IObjectImportListener ioil)
        {
            listeners.Add(ioil);
        }

        protected Collection<IObjectImportListener> Listeners
        { get { return listeners; } }

        #endregion

        /// <summary>
        /// Disposes any existing processor, copies the debug flag, and replaces both caches with
        /// empty ones of the given capacity, discarding every cached entry list. processDacl and
        /// processSacl are not read here.
        /// </summary>
        protected void InitAclProcessor(int objSecurityCacheSize, bool processDacl, bool processSacl)
        {
            if (aclProcessor != null) aclProcessor.Dispose();

            aclProcessor.EnableS4uDebugMode = enableS4uDebugMode;

            daclCache = new AclListCache(objSecurityCacheSize);
            saclCache = new AclListCache(objSecurityCacheSize);
        }

        /// <summary>
        /// Frees the processor's membership data and empties both caches while keeping their
        /// capacity; requires a prior InitAclProcessor so the caches exist.
        /// </summary>
        protected void ClearAclProcessor()
        {
            aclProcessor.FreeMembershipInfo();
            daclCache.Clear();
            saclCache.Clear();
        }

        /// <summary>
        /// Builds one security name per distinct SID, keeping the first account seen for each SID.
        /// Example: two entries sharing a SID, one a group and one a user, yield a single name
        /// typed by whichever came first. A null argument throws; an empty sequence returns an
        /// empty list.
        /// </summary>
        protected static ICollection<IConfRepSecurityName> ConvertToSecurityNames(IEnumerable<AccountData> table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            ConfRepSecurityNameType type;
            List<IConfRepSecurityName> list = new List<IConfRepSecurityName>();
            HashSet20<SecurityIdentifier> sidCache = new HashSet20<SecurityIdentifier>();

            foreach (AccountData acc in table)
            {
                // Duplicates are detected by SID only, so a later entry with a different logon
                // name for the same SID is dropped.
                if (sidCache.Contains(acc.Sid)) continue;

                sidCache.Put(acc.Sid);

                // Reset on every pass so any account type other than Group or User falls back to
                // User.
                type = ConfRepSecurityNameType.User;

                switch (acc.Type)
                {
                    case AccountType.Group:
                        type = ConfRepSecurityNameType.Group;
                        break;

                    case AccountType.User:
                        type = ConfRepSecurityNameType.User;
                        break;
                }

                list.Add(new ConfRepSecurityName(acc.DownLevelLogonName, acc.Sid.ToString(), type));
            }
            return list;
        }

        /// <summary>
        /// Builds the base object value: the type comes from the object, the name is the file part
        /// of the path and the parent is its directory part. Every property except permission
        /// properties becomes a property value, then owner and group are appended as "~O" and "~G".
        /// The three reference arguments must be non-null.
        /// </summary>
        protected IConfRepObjectValue ConvertFSObjToObjectValue(FSObject fsob,
                                                                DateTime dt,
                                                                AccountTable table,
                                                                string serverName)
        {
            if (fsob == null)
                throw new ArgumentNullException("fsob");

            if (serverName == null)
                throw new ArgumentNullException("serverName");

            if (table == null)
                throw new ArgumentNullException("table");
            
            ConfRepSession session = new ConfRepSession(dt);
            
            String type = fsob.ObjectType;
            String name = FileInfoU.GetFileName(fsob.ObjectPath);
            Guid id = Guid.Empty;
            
            ConfRepComputerObject var = new ConfRepComputerObject(session,
                                                          type,
                                                          name,
                                                          id.ToString(),
                                                          FileInfoU.GetDirectoryName(fsob.ObjectPath),
                                                          null,
                                                          serverName);

            List<IConfRepObjectPropertyValue> list = new List<IConfRepObjectPropertyValue>();

            //props
            foreach (String property in fsob.Properties)
            {
                String propValue = fsob.GetPropValue(property);

                String value = propValue;

                try
                {
                    // Permission properties are dropped from the property list; continue inside
                    // the try moves straight to the next property.
                    if (PropertyProcessor.IsPermissionProperty(property))
                        continue;

                    if (property == AppConstants.AC_NFA_PERMISSIONS ||
                        property == AppConstants.AC_SHARE_PERMISSIONS ||
                        property == AppConstants.AC_PESHARE_PERMISSIONS)
                    {
                        // Normalizes the hex text to uppercase with no leading zeros. Example:
                        // "001f01ff" parses to 2032127 and is written back as "1F01FF". Permission
                        // values use long, so they may exceed 32 bits.
                        value = long.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture);
                    }
                    else if (property == AppConstants.AC_OBJECTACCESS)
                    {
                        // Object access is limited to int; with AllowHexSpecifier, eight hex
                        // digits such as "FFFFFFFF" parse to -1 and print back as "FFFFFFFF".
                        value = int.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture);
                    }
                    else if (property == AppConstants.AC_ATTRIBUTES)
                    {
                        // The attribute text is hex, so "20" parses to 32, which is cast to
                        // FileAttributes and rendered by conv.
                        int attrs = int.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                        value = conv.ConvertToString((FileAttributes)attrs);
                    }

                    // Any other property is stored unchanged, with an empty string as the
                    // property's second argument.
                    list.Add(new ConfRepObjectPropertyValue(new ConfRepObjectProperty(property, String.Empty), value));
                }
                catch (Exception ex)
                {
                    // A value that fails to parse is traced with its raw text and left out; the
                    // remaining properties are still converted.
                    Tracer.TraceFormatInfo(TraceLevel.Level100, "IHB_CvFSoOV_Ex1", propValue, ex);
                }
            }

            // Owner and group are read as SecurityIdentifier objects; either may be null when the
            // descriptor lacks that section, and then no "~O" or "~G" entry is added.
            FileSystemSecurity security = FSObject.GetSecurity(fsob);
            SecurityIdentifier sid = (SecurityIdentifier)security.GetOwner(typeof(SecurityIdentifier));
            SecurityIdentifier group = (SecurityIdentifier)security.GetGroup(typeof(SecurityIdentifier));

            if (sid != null)
            {
                String newSid = null;

                // Falls back to the SID's string form, "S-1-..." style, when neither the account
                // table nor the resolver yields a name.
                bool b = Resolve(sid, table, out newSid);

                if (!b)
                    newSid = sid.ToString();

                list.Add(new ConfRepObjectPropertyValue(new ConfRepObjectProperty("~O", String.Empty), newSid));
            }

            if (group != null)
            {
                String newGroup = null;

                bool b = Resolve(group, table, out newGroup);

                if (!b)
                    newGroup = group.ToString();

                list.Add(new ConfRepObjectPropertyValue(new ConfRepObjectProperty("~G", String.Empty), newGroup));
            }

            return new ConfRepObjectValue(var, list, null, null);
        }
        
        /// <summary>
        /// Domain-based SIDs are looked up first in the supplied table by SID and domain SID. SIDs
        /// with no account domain, such as well-known ones, or domain SIDs missing from the table,
        /// go to sidResolver, whose result becomes the return value.
        /// </summary>
        private bool Resolve(SecurityIdentifier sid, AccountTable accounts, out String name)
        {
            name = null;

            if (sid.AccountDomainSid != null)
            {
                AccountData acc = accounts.GetBySid(sid, sid.AccountDomainSid);

                if (acc != null)
                {
                    name = acc.DownLevelLogonName;
                    return true;
                }
            }

            return sidResolver.ResolveSid(sid, out name);
        }

        /// <summary>
        /// Base conversion plus DACL and SACL built by GetDaclEntries and GetSaclEntries. node must
        /// be non-null because its server name is read immediately, and InitAclProcessor must have
        /// run so the caches exist.
        /// </summary>
        [Obsolete("use ConvertFSObjToObjectValue2")]
        protected IConfRepObjectValue ConvertFSObjToObjectValue(FSObject fsob,
                                                                DateTime dt,
                                                                AccountTable table,
                                                                BaseNode node,
                                                                bool processDacl,
                                                                bool processSacl)
        {
            IConfRepObjectValue value = ConvertFSObjToObjectValue(fsob, dt, table, node.ServerData.ServerName);

            FileSystemSecurity security = FSObject.GetSecurity(fsob);

            // The access and audit SDDL strings are the cache keys; the owner and group SDDL only
            // gates whether the DACL is processed.
            String securityEntity = security.GetSecurityDescriptorSddlForm(AccessControlSections.Access);
            String auditEntity = security.GetSecurityDescriptorSddlForm(AccessControlSections.Audit);

            String ownerGroupEntity = security.GetSecurityDescriptorSddlForm(AccessControlSections.Owner | AccessControlSections.Group);

            if (processDacl)
            {
                // When the descriptor has neither owner nor group, its SDDL is empty and the DACL
                // is skipped entirely, even with processDacl set.
                if (ownerGroupEntity != String.Empty)
                {
                    List<IConfRepSecurityEntry> dacl;

                    //cached or not
                    if (daclCache.Contains(node, securityEntity))
                    {
                        dacl = daclCache.Get(node, securityEntity);
                    }
                    else
                    {
                        // On a cache miss the entries are computed once and stored, so the next
                        // object on the same node with the same access SDDL takes the cached list.
                        dacl = GetDaclEntries(node, security, table);
                        daclCache.Push(node, securityEntity, dacl);
                    }

                    //add access security descriptor
                    if (!String.IsNullOrEmpty(securityEntity))
                    {
                        // The second argument is true when the descriptor has no explicit access
                        // rules, that is, when every access rule is inherited.
                        ConfRepSecurityValue secVal =
                            new ConfRepSecurityValue(securityEntity,
                                                     !AclProcessor.ContainsExplicitAccessRules(security),
                                                     dacl);

                        value.DACLValue = secVal;
                    }
                }
            }

            // The SACL is processed only when auditing is requested and the audit SDDL is
            // non-empty; the cache works like the DACL one above.
            if (processSacl && auditEntity != String.Empty)
            {
                List<IConfRepSecurityEntry> sacl;

                //cached or not
                if (saclCache.Contains(node, auditEntity))
                {
                    sacl = saclCache.Get(node, auditEntity);
                }
                else
                {
                    sacl = GetSaclEntries(node, security, table);
                    saclCache.Push(node, auditEntity, sacl);
                }

                //add audit security descriptor
                if (String.IsNullOrEmpty(auditEntity))
                {
                    auditEntity = "SACL";
                }
                ConfRepSecurityValue secVal =
                            new ConfRepSecurityValue(auditEntity,
                                                     !AclProcessor.ContainsExplicitAuditRules(security),
                                                     sacl);

                value.SACLValue = secVal;
            }

            return value;
        }

        /// <summary>
        /// First records every SID named in the original access rules, both explicit and inherited,
        /// then walks the rules returned by ExpandDacl. An entry gets the include-effective flag
        /// false when its SID was in the original descriptor, and true when it appears only after
        /// expansion. Every entry is typed Allowed, whatever the rule's access type.
        /// </summary>
        private List<IConfRepSecurityEntry> GetDaclEntries(BaseNode baseNode, FileSystemSecurity sd, AccountTable registryTable)
        {
            List<IConfRepSecurityEntry> confRepSecurityList = new List<IConfRepSecurityEntry>();

            //addd all explictly added identities to special list
            AccountTable explicitlySIDfromSD = new AccountTable();
            foreach (FileSystemAccessRule rule in sd.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                SecurityIdentifier sid = rule.IdentityReference as SecurityIdentifier;
                if (sid.AccountDomainSid != null)
                {
                    // Replace stores each SID once. SIDs with no account domain are stored under
                    // the server's domain SID, and the lookups below apply the same rule so the
                    // keys match.
                    explicitlySIDfromSD.Replace(new AccountData(sid, sid.AccountDomainSid));
                }
                else
                {
                    explicitlySIDfromSD.Replace(new AccountData(sid, baseNode.ServerData.AccountDomainSid));
                }
            }

            //decompile ACLs with changed DACL to properly show Effective rights
            FileSystemSecurity expandSd = aclProcessor.ExpandDacl(sd, registryTable.Keys, baseNode);

            //creates ConfRepSecurityEntry
            foreach (FileSystemAccessRule rule in expandSd.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                SecurityIdentifier sid = rule.IdentityReference as SecurityIdentifier;
                bool bIncludeEffectivePermitions = true;

                if (sid.AccountDomainSid != null)
                {
                    if (explicitlySIDfromSD.Contains(new AccountData(sid, sid.AccountDomainSid)))
                    {
                        bIncludeEffectivePermitions = false;
                    }
                }
                else if (explicitlySIDfromSD.Contains(new AccountData(sid, baseNode.ServerData.AccountDomainSid)))
                {
                    bIncludeEffectivePermitions = false;
                }

                //add new entry ConfRepSecurityEntry
                confRepSecurityList.Add(new ConfRepSecurityEntry(rule.IdentityReference.ToString(),
                                                      Guid.Empty,
                                                      (int)rule.FileSystemRights,
                                                      ConfRepSecurityEntryType.Allowed,
                                                      bIncludeEffectivePermitions));
            }
            return confRepSecurityList;
        }

        /// <summary>
        /// Mirrors GetDaclEntries for audit rules using the static AclProcessor.ExpandSacl, and
        /// adds the audit type to each entry.
        /// </summary>
        private static List<IConfRepSecurityEntry> GetSaclEntries(BaseNode baseNode, FileSystemSecurity sd, AccountTable registryTable)
        {
            List<IConfRepSecurityEntry> confRepSecurityList = new List<IConfRepSecurityEntry>();

            //add all explicitly added sids to special list
            AccountTable explicitlySIDfromSD = new AccountTable();
            foreach (FileSystemAuditRule rule in sd.GetAuditRules(true, true, typeof(SecurityIdentifier)))
            {
                SecurityIdentifier sid = rule.IdentityReference as SecurityIdentifier;
                if (sid.AccountDomainSid != null)
                {
                    explicitlySIDfromSD.Replace(new AccountData(sid, sid.AccountDomainSid));
                }
                else
                {
                    explicitlySIDfromSD.Replace(new AccountData(sid, baseNode.ServerData.AccountDomainSid));
                }
            }

            //decompile ACLs with changed SACL to properly show Effective rights
            FileSystemSecurity expandSd = AclProcessor.ExpandSacl(sd, registryTable.Keys, baseNode);

            //creates ConfRepSecurityEntry
            foreach (FileSystemAuditRule rule in expandSd.GetAuditRules(true, true, typeof(SecurityIdentifier)))
            {
                SecurityIdentifier sid = rule.IdentityReference as SecurityIdentifier;
                bool bIncludeEffectivePermitions = true;

                if (sid.AccountDomainSid != null)
                {
                    if (explicitlySIDfromSD.Contains(new AccountData(sid, sid.AccountDomainSid)))
                    {
                        bIncludeEffectivePermitions = false;
                    }
                }
                else if (explicitlySIDfromSD.Contains(new AccountData(sid, baseNode.ServerData.AccountDomainSid)))
                {
                    bIncludeEffectivePermitions = false;
                }

                //convert AuditFlags to Audit Settings
                ConfRepSecurityEntryType auditType = ConfRepSecurityEntryType.SuccessAudited;
                // Failure is checked first, so a rule auditing both success and failure is
                // reported as FailureAudited. A rule with neither flag keeps the SuccessAudited
                // default.
                if (Funcs.HasAnyOfBits(rule.AuditFlags, AuditFlags.Failure))
                {
                    auditType = ConfRepSecurityEntryType.FailureAudited;
                }
                else if (Funcs.HasAnyOfBits(rule.AuditFlags, AuditFlags.Success))
                {
                    auditType = ConfRepSecurityEntryType.SuccessAudited;
                }

                //add new enty for ConfRepSecurityEntry
                confRepSecurityList.Add(new ConfRepSecurityEntry(rule.IdentityReference.ToString(),
                                                         Guid.Empty,
                                                         (int)rule.FileSystemRights,
                                                         auditType,
                                                         bIncludeEffectivePermitions));
            }
            return confRepSecurityList;
        }

        /// <summary>
        /// Newer conversion: node and table are checked here, fsob is checked by the base
        /// conversion, and InitAclProcessor must have run. On a cache miss it computes a marker
        /// from the descriptor's rules, and the SDDL written to the value may become
        /// "marker,(SDDL)".
        /// </summary>
        protected IConfRepObjectValue ConvertFSObjToObjectValue2(FSObject fsob,
                                                                DateTime dt,
                                                                AccountTable table,
                                                                BaseNode node,
                                                                bool processDacl,
                                                                bool processSacl,
                                                                HashSet20<BaseNode> serverNodes)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (table == null)
                throw new ArgumentNullException("table");

            IConfRepObjectValue value = ConvertFSObjToObjectValue(fsob, dt, table, node.ServerData.ServerName);

            FileSystemSecurity security = FSObject.GetSecurity(fsob);

            String mask = null;
            String maskR = null;
            String auditMaskR = null;
            // The marker is the server's account domain SID string when it has one, otherwise the
            // server name.
            String computerDomainSid = node.ServerData.ServerName;
            if (node.ServerData.AccountDomainSid != null)
            {
                computerDomainSid = node.ServerData.AccountDomainSidString;
            }

            String securityEntity = security.GetSecurityDescriptorSddlForm(AccessControlSections.Access);
            String auditEntity = security.GetSecurityDescriptorSddlForm(AccessControlSections.Audit);

            String ownerGroupEntity = security.GetSecurityDescriptorSddlForm(AccessControlSections.Owner | AccessControlSections.Group);

            if (processDacl)
            {
                if (ownerGroupEntity != String.Empty)
                {
                    List<IConfRepSecurityEntry> dacl;

                    //cached or not
                    if (daclCache.Contains(node, securityEntity))
                    {
                        dacl = daclCache.Get(node, securityEntity);
                    }
                    else
                    {
                        dacl = new List<IConfRepSecurityEntry>();

                        HashSet20<SecurityIdentifier> hash = new HashSet20<SecurityIdentifier>();

                        foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                        {
                            SecurityIdentifier sid = rule.IdentityReference as SecurityIdentifier;
                            hash.Put(sid);
                        }

                        // The marker is computed only on a cache miss; on a hit maskR stays null,
                        // and the value carries the plain SDDL string.
                        maskR = GetDaclEntries2ValidMaskRule(security.GetAccessRules(true, true, typeof(SecurityIdentifier)), computerDomainSid);

                        // ExpandDacl2 receives no descriptor, only the account table, node, server
                        // nodes and object path, and its result is copied into a new list before
                        // caching.
                        dacl = new List<IConfRepSecurityEntry>(aclProcessor.ExpandDacl2(null, table, node, false, serverNodes, fsob.ObjectPath));

                        daclCache.Push(node, securityEntity, dacl);
                    }

                    //add access security descriptor
                    if (!String.IsNullOrEmpty(securityEntity))
                    {
                        mask = securityEntity;
                        if (maskR != null)
                        {
                            // With marker M and access SDDL D:(A;;FA;;;SY), the resulting mask is
                            // "M,(D:(A;;FA;;;SY))".
                            mask = Funcs.Formatter(@"{0},({1})", maskR, securityEntity);
                        }

                        ConfRepSecurityValue secVal =
                            new ConfRepSecurityValue(mask,
                                                     !AclProcessor.ContainsExplicitAccessRules(security),
                                                     dacl);

                        value.DACLValue = secVal;
                    }
                }
            }

            if (processSacl && auditEntity != String.Empty)
            {
                List<IConfRepSecurityEntry> sacl;

                //cached or not
                if (saclCache.Contains(node, auditEntity))
                {
                    sacl = saclCache.Get(node, auditEntity);
                }
                else
                {
                    sacl = new List<IConfRepSecurityEntry>();
                    HashSet20<SecurityIdentifier> hash = new HashSet20<SecurityIdentifier>();

                    foreach (FileSystemAuditRule rule in security.GetAuditRules(true, true, typeof(SecurityIdentifier)))
                    {
                        SecurityIdentifier sid = rule.IdentityReference as SecurityIdentifier;
                        hash.Put(sid);
                    }

                    auditMaskR = GetDaclEntries2ValidMaskRule(security.GetAuditRules(true, true, typeof(SecurityIdentifier)), computerDomainSid);

                    // ExpandSacl2 receives the descriptor together with the set of SIDs collected
                    // from its audit rules just above.
                    sacl = new List<IConfRepSecurityEntry>(aclProcessor.ExpandSacl2(security, table, node, hash));

                    saclCache.Push(node, auditEntity, sacl);
                }

                //add audit security descriptor
                if (String.IsNullOrEmpty(auditEntity))
                {
                    auditEntity = "SACL";
                }

                mask = auditEntity;

                if (auditMaskR != null)
                {
                    // Built like the access mask; auditMaskR is set only on a SACL cache miss, so
                    // a cache hit yields the plain audit SDDL.
                    mask = Funcs.Formatter(@"{0},({1})", auditMaskR, auditEntity);
                }

                ConfRepSecurityValue secVal =
                            new ConfRepSecurityValue(mask,
                                                     !AclProcessor.ContainsExplicitAuditRules(security),
                                                     sacl);

                value.SACLValue = secVal;
            }

            return value;
        }


        /// <summary>
        /// Returns computerDomainSid for the first rule whose SID has no account domain and is
        /// neither Everyone nor Authenticated Users, for example a built-in group or a local system
        /// SID. Rules with domain SIDs are skipped. Returns null when no rule qualifies, including
        /// for an empty collection. Used for both access and audit rules.
        /// </summary>
        private static String GetDaclEntries2ValidMaskRule(AuthorizationRuleCollection authorizationRuleCollection, String computerDomainSid)
        {
            foreach (AuthorizationRule rule in authorizationRuleCollection)
            {
                SecurityIdentifier sid = rule.IdentityReference as SecurityIdentifier;

                if (sid.AccountDomainSid != null)
                    continue;

                // SecurityIdentifier compares by value here, so fresh instances for the two
                // well-known SIDs match rules that name those SIDs.
                if (sid != new SecurityIdentifier(WellKnownSidType.WorldSid, null) /*Everyone*/ &&
                   sid != new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null) /*Authenticated*/)
                {
                    return computerDomainSid;
                }
            }
            return null;
        }


        /// <summary>
        /// Standard dispose pattern; the finalizer call is suppressed because Dispose(true) has
        /// already released the processor.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed ACL processor is released, and only when disposing is true. The caches
        /// and listeners are left as they are.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (aclProcessor == null) return;

                aclProcessor.Dispose();
            }
        }
    }
}
