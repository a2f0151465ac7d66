/*
 * Collects registry keys as snapshot records and, before collecting, checks or configures
 * success-audit rules for the Everyone SID in those keys' SACLs. A caller constructs the provider
 * and calls Init to prepare the HKLM and Users bases. It may then call SetupAuditConfiguration
 * before enumerating GetData. GetData first runs the audit pass: in configuring mode it adjusts
 * keys from the current-config list and adds missing rules to the audited keys, either through the
 * key handle or remotely through SetNamedSecurityInfo. Otherwise, when object-audit checking is
 * on, it only reports keys that lack the rule. It then yields one record per audited key and, when
 * recursive, per subkey, holding its values and explicit security descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using Ellavan;
using Ellavan.Registry;
using Ellavan.WSA.Common;
using PrivaLio;
using SCMLib.HostImpl;
using static Ellavan.Win32Api.Security;
using Ellavan.Common.Wmi;

namespace SCMLib.DataCollecting
{
    public class RegistryDataProvider_New : RemoteRegistryCollectorProvider_New
    {
        /// <summary>
        /// Rights mask that every audit rule added here carries; HasAuditRule counts a rule as
        /// sufficient only when it covers all five of these rights.
        /// </summary>
        public const RegistryRights RegistryAuditFlags = RegistryRights.SetValue | RegistryRights.CreateSubKey | RegistryRights.Delete | RegistryRights.ChangePermissions | RegistryRights.TakeOwnership;
        /// <summary>
        /// False until SetupAuditConfiguration runs; when true, the audit pass changes SACLs
        /// instead of only checking them.
        /// </summary>
        private bool currentConfigEnabled;
        /// <summary>
        /// Keys read in GetData; the same list is configured or checked for auditing in the audit
        /// pass.
        /// </summary>
        private readonly ICollection<RegistryKeyPathInfo> keyPathToAudit;
        /// <summary>
        /// Keys touched only in configuring mode, through CollectData.
        /// </summary>
        private readonly ICollection<RegistryKeyPathInfo> keyPathToAuditCurConfig;
        /// <summary>
        /// Assigned in Init and disposed in Dispose; a key whose hive is not LocalMachine is always
        /// opened from USersBase.
        /// </summary>
        private WinAPIRegistryKeyBase localHKLMBase, USersBase;
        /// <summary>
        /// The initializer value is always replaced by the constructor from the snapshot options.
        /// </summary>
        private readonly bool checkObjectAudit = true;

        internal RegistryDataProvider_New(string snapshotId, ErrorHandler AuditAutoErrorHandler, ErrorHandler errorHandler, SCMLib.Omits.OmitCollectList omitCollectList, WMISnapShot.SnapshotOptions snapshotOptions, ICollection<RegistryKeyPathInfo> keyPathToAudit, ICollection<RegistryKeyPathInfo> keyPathToAuditCurConfig, bool isGetCurConfig, ICancellationToken cancellationToken)
            : base(snapshotId, AuditAutoErrorHandler, errorHandler, omitCollectList, snapshotOptions.TempPath, cancellationToken)
        {
            this._local = snapshotOptions.IsLocal;
            this.keyPathToAudit = keyPathToAudit;
            this.keyPathToAuditCurConfig = keyPathToAuditCurConfig;
            this.checkObjectAudit = snapshotOptions.CheckObjectAudit;

            // _usePrivileges is only turned on when the backup privilege is listed, and then only
            // for a non-current-config run or when running as an agent.
            if(snapshotOptions.Privileges.Contains("SeBackupPrivilege"))
            {
                if(!isGetCurConfig || ServerProcessor.IsAgent)
                {
                    this._usePrivileges = true;
                }
            }
        }

        #region properties

        /// <summary>
        /// Everyone SID used when building, matching and purging the audit rules.
        /// </summary>
        static readonly SecurityIdentifier WorldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        /// <summary>
        /// Returns a new one-element array on each call; element 0 is the class name used for every
        /// record.
        /// </summary>
        public override string[] WMIClassList
        {
            get {return new[]{ RootClassNames.WinRegData };}
        }

        #endregion

        #region public interface

        /// <summary>
        /// Iterator: none of this runs until the caller starts enumerating, and the audit pass runs
        /// once at the start of each enumeration.
        /// </summary>
        public override IEnumerable<RecordBuilder> GetData()
        {
            // When the whole class is omitted, one record marked failed is yielded and no key is
            // read or audited.
            if (IsObjMatchToOmit(WMIClassList[0]))
            {
                RecordBuilder rec = new RecordBuilder(_serverName, RootClassNames.Registry, WMIClassList[0]);
                rec.IsFailed = true;
                yield return rec;
                yield break;
            }

            SetupRegistryAuditInCullectionInterval();
            foreach(RegistryKeyPathInfo keyInfo in keyPathToAudit)
            {
                // Any hive other than LocalMachine is looked up under the Users base.
                WinAPIRegistryKeyBase hkeyByName = (keyInfo.Hive == RegistryHive.LocalMachine) ? this.localHKLMBase : this.USersBase;
                WinAPIRegistryKeyBase remoteKey = null;
                WinAPIRegistryKeyBase localKey = null;
                try
                {
                    try
                    {
                        if (!hkeyByName.SubKeyExist(keyInfo.KeySubPath))
                        {
                            Tracer.TraceInfo(Tracer.Level.Level50, $"SetupRegistryAuditInCullectionInterval: Path {hkeyByName.Name}\\{keyInfo.KeySubPath} not found");
                            // A missing key is skipped silently apart from the trace and yields no
                            // record.
                            continue;
                        }
                        Tracer.TraceInfo(Tracer.Level.Level100, "Reading registry key " + keyInfo.FullPath + "\\");
                        // ACCESS_SYSTEM_SECURITY is requested because reading the key's SACL
                        // requires it.
                        remoteKey = hkeyByName.OpenSubKeyBase(keyInfo.KeySubPath, REGSAM.ACCESS_SYSTEM_SECURITY | hkeyByName.DefaultREGSAM, false);
                        localKey = SaveToFileRemoteKeyAndReopenItLocally(remoteKey, _usePrivileges, _serverName, true);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceInfo($"Opening registry key {keyInfo.FullPath} failed: {ex}");
                        // The rethrow leaves the iterator, so an opening failure ends enumeration
                        // for all remaining keys; the finally block still disposes whatever was
                        // opened.
                        throw;
                    }

                    // The key is passed with a null relative path, so the first record describes
                    // the key itself.
                    foreach(var item in GetInfoRecBuildersSafe(localKey, keyInfo.FullPath, null, keyInfo.Recursive))
                    {
                        yield return item;
                    }
                }
                finally
                {
                    // Both handles are owned here; GetInfoRecBuildersSafe never disposes the key
                    // it is given.
                    remoteKey?.Dispose();
                    localKey?.Dispose();
                }
            }
        }

        /// <summary>
        /// Must be called before GetData enumerates for configuring mode to take effect.
        /// </summary>
        public override void SetupAuditConfiguration()
        {
            this.currentConfigEnabled = true;
        }

        public override string ToString()
        {
            return "Registry";
        }

        #endregion

        /// <summary>
        /// KEY_WOW64_64KEY is added to the HKLM access mask and copied to the Users base, so keys
        /// opened from either base see the 64-bit registry view rather than the redirected 32-bit
        /// one.
        /// </summary>
        public override void Init()
        {
            base.Init();
            var hkcu = HKLM;
            var hkuBase = Users;
            var hklm = HKLM;
            hklm.DefaultREGSAM |= REGSAM.KEY_WOW64_64KEY;
            hkuBase.DefaultREGSAM = hklm.DefaultREGSAM;
            hkcu.DefaultREGSAM = hklm.DefaultREGSAM;
            this.localHKLMBase = HKLM;
            this.USersBase = Users;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                localHKLMBase?.Dispose();
                localHKLMBase = null;
                
                USersBase?.Dispose();
                USersBase = null;
                
                // GC.SuppressFinalize is called only on the explicit dispose path, before the base
                // class releases its own resources.
                GC.SuppressFinalize(this);
            }

            base.Dispose(isDisposing);
        }

        /// <summary>
        /// The loop returns on its first pass, so the result rests on the first rule in the
        /// collection; an empty collection gives false.
        /// </summary>
        static bool HasAuditRule(AuthorizationRuleCollection auditRules, bool isRecursive)
        {
            if (0 ==  auditRules.Count)
            {
                Tracer.TraceInfo(Tracer.Level.Level100, "this key hasn't any audit permissions");
            }
            
            foreach (RegistryAuditRule rule in auditRules)
            {
                const RegistryRights flags = RegistryRights.SetValue | RegistryRights.CreateSubKey | RegistryRights.Delete | RegistryRights.ChangePermissions | RegistryRights.TakeOwnership;
                // A rule matches only when it is for Everyone, audits success, and covers every
                // right in flags. Example: a rule with only SetValue|CreateSubKey gives a masked
                // value unequal to flags, so false.
                bool everyOne = (rule.IdentityReference == WorldSid);
                bool audtSuccess = (rule.AuditFlags & AuditFlags.Success) != 0;
                
                if (isRecursive)
                {
                    // For a recursive key the rule must also have ContainerInherit so that subkeys
                    // inherit the audit.
                    bool auditAll = ((rule.InheritanceFlags & InheritanceFlags.ContainerInherit) != 0);
                    return everyOne && audtSuccess && auditAll && (rule.RegistryRights & flags) == flags;
                }
                return everyOne && audtSuccess && (rule.RegistryRights & flags) == flags;
            }
            return false;
        }

        /// <summary>
        /// Every per-key failure in this pass is only traced, so the pass never stops GetData from
        /// collecting.
        /// </summary>
        void SetupRegistryAuditInCullectionInterval()
        {
            Tracer.TraceInfo(Tracer.Level.Level50, string.Format("_serverName = {0}; currentConfigEnabled = {1}; checkObjectAudit = {2}; _local = {3}", _serverName, currentConfigEnabled, checkObjectAudit, _local));

            if (currentConfigEnabled)
            {
                // Configuring mode first runs CollectData on the current-config keys, before the
                // audited keys are handled.
                foreach (RegistryKeyPathInfo curAuditKeyInfo in keyPathToAuditCurConfig)
                {
                    WinAPIRegistryKeyBase hkeyByName = (curAuditKeyInfo.Hive == RegistryHive.LocalMachine) ? this.localHKLMBase : USersBase;
                    WinAPIRegistryKeyBase auditKey = null;
                    try
                    {
                        Tracer.TraceInfo("registry path for auditing is- " + curAuditKeyInfo.FullPath + "\\");
                        if (!OpenRemoteRegistryKey(hkeyByName, curAuditKeyInfo.KeySubPath, out auditKey))
                        {
                            Tracer.TraceInfo($"SetupRegistryAuditInCullectionInterval: Path {hkeyByName.Name}\\{curAuditKeyInfo.KeySubPath} not found.");
                            continue;
                        }
                        CollectData(auditKey, curAuditKeyInfo);
                    }
                    catch(Exception ex)
                    {
                        Tracer.TraceInfo($"Error when setting up audit rule for {curAuditKeyInfo.FullPath} : {ex}");
                    }
                    finally
                    {
                        auditKey?.Dispose();
                    }
                }
            }

            // With neither flag set, no SACL is read or written.
            if (currentConfigEnabled || checkObjectAudit)
            {
                foreach (RegistryKeyPathInfo oldAuditKeyInfo in keyPathToAudit)
                {
                    WinAPIRegistryKeyBase hkeyByName = (oldAuditKeyInfo.Hive == RegistryHive.LocalMachine) ? this.localHKLMBase : USersBase;
                    WinAPIRegistryKeyBase auditKey = null;
                    try
                    {
                        if (!OpenRemoteRegistryKey(hkeyByName, oldAuditKeyInfo.KeySubPath, out auditKey))
                        {
                            Tracer.TraceInfo($"SetupRegistryAuditInCullectionInterval: Path {hkeyByName.Name}\\{oldAuditKeyInfo.KeySubPath} not found.");
                            continue;
                        }
                        // Configuring mode adds the missing rule, while check mode only raises a
                        // warning through the auto-audit handler when the rule is absent.
                        if (currentConfigEnabled)
                        {
                            SetupAuditOnKeyWithNoDaclRights(auditKey, oldAuditKeyInfo);
                        }
                        else if (!IsAuditedKeyExist(auditKey, oldAuditKeyInfo))
                        {
                            NotifyAboutAutoAuditFailure(oldAuditKeyInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceInfo((currentConfigEnabled ? "Error setup registry config" : "Error checking registry audit") + string.Format(" on {0}: {1}", oldAuditKeyInfo.FullPath, ex));
                    }
                    finally
                    {
                        auditKey?.Dispose();
                    }
                }
            }
        }
        
        /// <summary>
        /// Local targets are written through the open key handle; remote ones by object name, with
        /// retries.
        /// </summary>
        void SetupAuditOnKeyWithNoDaclRights(WinAPIRegistryKeyBase hkey, RegistryKeyPathInfo curAuditKeyInfo)
        {
            Tracer.TraceInfo("KeyWithNoDaclRights: registry path for auditing is- " + curAuditKeyInfo.FullPath +"\\");
            if (_local)
        {
                SetupSACLPermissionsOnLocalKeyWithNoDaclRights(hkey, curAuditKeyInfo);
            }
            else
            {
                SetupSACLPermissionsOnRemoteKeyWithNoDaclRights(hkey, curAuditKeyInfo);
            }
        }

        /// <summary>
        /// Both explicit and inherited rules are considered, so a rule inherited from a parent also
        /// counts. Any failure reading the SACL is reported as not audited, which makes callers add
        /// a rule or warn.
        /// </summary>
        bool IsAuditedKeyExist(WinAPIRegistryKeyBase hkey, RegistryKeyPathInfo auditKeyInfo)
        {
            bool res;
            try
            {
                Tracer.TraceInfo(Tracer.Level.Level50, "IsAuditedKeyExist: this key has any audit permissions- " + auditKeyInfo.FullPath + "\\");
                
                RegistrySecurity sec = new RegistrySecurity();
                sec.SetSecurityDescriptorBinaryForm(hkey.RemotedGetAccessControl(AccessControlSections.Audit));

                bool isAudited = HasAuditRule(sec.GetAuditRules(true, true, typeof(SecurityIdentifier)), auditKeyInfo.Recursive);
                Tracer.TraceInfo(Tracer.Level.Level50,  "IsAuditedKeyExist: key " + auditKeyInfo.FullPath + " has" + (isAudited ? " audit permissions" : " NOT audit permissions"));
                res = isAudited;
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo($"Registry keys {auditKeyInfo.FullPath} checking on needed permissions failed: {ex}");
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Returns false with a null key only when the subkey is missing; an error while opening is
        /// thrown to the caller. On success the caller owns the returned key.
        /// </summary>
        bool OpenRemoteRegistryKey(WinAPIRegistryKeyBase hkeyBase, string keyPath, out WinAPIRegistryKeyBase outKey)
        {
            if (!hkeyBase.SubKeyExist(keyPath))
            {
                outKey = null;
                return false;
            }
            var hkeyToWatch = hkeyBase.OpenSubKeyBase(keyPath, REGSAM.ACCESS_SYSTEM_SECURITY | hkeyBase.DefaultREGSAM, false);

            outKey = hkeyToWatch;
            return true;
        }

        void NotifyAboutAutoAuditFailure(RegistryKeyPathInfo keyPathInfo)
        {
            // mainSubpath is the first segment of the subpath, e.g. "SOFTWARE" for
            // "SOFTWARE\App\Cfg", and is used only in the trace.
            string mainSubpath = keyPathInfo.KeySubPath.Split('\\')[0];
            Tracer.TraceInfo($"Audit was not set as registry ket {keyPathInfo.KeySubPath} and parent key {mainSubpath} not found");
            string invErrMessage = string.Format(Properties.Resources.RegistryAuditWarning, "CurrentUser", "CurrentUser");
            // Reported with code -1, using an error record built on the HKLM base name.
            _autoAuditErrorHandler(invErrMessage, -1, GetErrorRecord(HKLM.Name), ToString());
        }

        /// <summary>
        /// Iterator that yields a record for one key and then recurses depth-first into its
        /// subkeys. relativeKeyPath is opened under auditKey; null or empty means auditKey itself.
        /// </summary>
        IEnumerable<RecordBuilder> GetInfoRecBuildersSafe(WinAPIRegistryKeyBase auditKey, string keyFullPath, string relativeKeyPath, bool recursive)
        {
            RecordBuilder rec = null;
            bool isOmitted = false;
            WinAPIRegistryKeyBase currentKey = null;
            string currentPath = null;
            try
            {
                try
                {
                    rec = new RecordBuilder(_serverName, RootClassNames.Registry, WMIClassList[0]);
                    if (!string.IsNullOrEmpty(relativeKeyPath))
                    {
                        rec.AddProperty(RootPropertyNames.RegPath, Funcs.Combine(keyFullPath, relativeKeyPath));
                        rec.SetKeyProperty(RootPropertyNames.RegPath, Funcs.Combine(keyFullPath, relativeKeyPath));
                        // The opened subkey is owned by this call and released in the finally
                        // block.
                        currentKey = auditKey.OpenSubKeyBase(relativeKeyPath, false);
                        currentPath = Funcs.Combine(keyFullPath, relativeKeyPath);
                    }
                    else
                    {
                        currentKey = auditKey;
                        currentPath = keyFullPath;
                        rec.AddProperty(RootPropertyNames.RegPath, keyFullPath);
                        rec.SetKeyProperty(RootPropertyNames.RegPath, keyFullPath);
                    }

                    string values = string.Empty;
                    foreach (string valueName in currentKey.GetValueNames())
                    {
                        RegistryValueKind valueKind;
                        // The DWORD and QWORD casts reinterpret the signed value as unsigned, e.g.
                        // a DWORD read as -1 becomes 4294967295.
                        object value = currentKey.GetValue(valueName, out valueKind, null);
                        switch (valueKind)
                        {
                            case RegistryValueKind.Unknown:
                                continue;
                            case RegistryValueKind.DWord:
                                value = (uint)(int)value;
                                break;
                            case RegistryValueKind.QWord:
                                value = (ulong)(long)value;
                                break;
                        }
                        // Each value is appended as escaped "name:TYPE=value;", where TYPE is the
                        // RegistryValueType name for the kind's number, e.g. DWord (4) gives
                        // REG_DWORD.
                        values += string.Format("{0}={1};",
                            AD_Utils.EscapeString(string.Format("{0}:{1}", valueName, (RegistryValueType)valueKind), false),
                            AD_Utils.EscapeString(value.ToString(), false));
                    }
                    rec.AddPropertyWithUnescapedValue(RootPropertyNames.RegValues, values);

                    var sec = new RegistrySecurity();
                    sec.SetSecurityDescriptorBinaryForm(currentKey.RemotedGetAccessControl(AccessControlSections.All));
                    // Inherited ACEs are removed so the stored descriptor holds only rules set on
                    // this key; it is stored as hex with no dashes.
                    RegistrySecurity explicitSec = WinAPIRegistryKey.RemoveInheritedACLs(sec);
                    rec.AddProperty(RootPropertyNames.RegSecurityDescriptor, BitConverter.ToString(explicitSec.GetSecurityDescriptorBinaryForm()).Replace("-", string.Empty));
                    isOmitted = IsObjMatchToOmit(rec);
                }
                catch (Exception ex)
                {
                    // A failure on the one path equal to "IgnoredRegistryKeyPath"
                    // (case-insensitive) is ignored entirely; relativeKeyPath is null for a
                    // top-level key.
                    if (relativeKeyPath == null || string.Compare(keyFullPath + "\\" + relativeKeyPath, "IgnoredRegistryKeyPath", true) != 0)
                    {
                        string message = string.Format("Reading registry key failed: {0}{1}", ex, Environment.NewLine)
                            + "Server: " + _serverName + Environment.NewLine
                            + "Key: " + (string.IsNullOrEmpty(relativeKeyPath) ? keyFullPath : keyFullPath + "\\" + relativeKeyPath);
                        // rec is null only when building the record itself threw; otherwise the
                        // record is kept, marked failed, and still yielded below.
                        if (rec != null)
                        {
                            isOmitted = IsObjMatchToOmit(rec);
                            rec.IsFailed = true;
                        }
                        if (!isOmitted)
                        {
                            var win32Ex = ex as Win32Exception;
                            // Errors with code 2 or 3, or a FileNotFoundException, are only
                            // traced. Other errors go to _errorHandler, and the message is traced
                            // only when the handler returns true.
                            if ((win32Ex != null && (win32Ex.ErrorCode == 2 || win32Ex.ErrorCode == 3)) || ex is FileNotFoundException)
                            {
                                Tracer.TraceInfo(message);
                            }
                            else if (_errorHandler(string.Format(Properties.Resources.RegistryDataProvError, ex.Message, keyFullPath), ServerInfoProvider.GetVaildErrorCodeFromException(ex), rec, ToString()))
                            {
                                Tracer.TraceInfo(message);
                            }
                        }
                    }
                }

                if (rec != null)
                {
                    // An omitted record is yielded as failed instead of being dropped.
                    if (!rec.IsFailed)
                        rec.IsFailed = isOmitted;
                    yield return rec;
                }

                // A null currentKey means the subkey could not be opened, so there is nothing to
                // recurse into.
                if (currentKey == null)
                    yield break;

                if (recursive)
                {
                    // Recursion passes currentKey and currentPath as the new base, so each child
                    // opens relative to its parent's handle.
                    if (!isOmitted)
                    {
                        foreach (string subKeyName in currentKey.GetSubKeyNames())
                        {
                            foreach (var item in GetInfoRecBuildersSafe(currentKey, currentPath, subKeyName, true))
                            {
                                yield return item;
                            }
                        }
                    }
                    else if (currentConfigEnabled && _local)
                    {
                        // Strips the hive name from the path, e.g.
                        // "HKEY_LOCAL_MACHINE\SOFTWARE\App\Sub" with parent
                        // "HKEY_LOCAL_MACHINE\SOFTWARE\App" gives "SOFTWARE\App\Sub".
                        string localSubPath = currentPath.Substring(keyFullPath.IndexOf('\\') + 1);
                        // In local configuring mode an omitted key's subtree is not read, but its
                        // audit-rule inheritance is still adjusted.
                        using (WinAPIRegistryKeyBase localRoot = OpenLocalRegistry(currentKey.HiveBase, _usePrivileges, _serverName))
                        using (WinAPIRegistryKeyBase localKey = localRoot.OpenSubKeyBase(localSubPath, REGSAM.ACCESS_SYSTEM_SECURITY | localRoot.DefaultREGSAM, false))
                        {
                            CollectDataLocal(localKey, keyFullPath);
                        }
                    }
                }
            }
            finally
            {
                // Only keys this call opened are disposed; the caller's key is left open for its
                // own use.
                if (currentKey != auditKey)
                    currentKey?.Dispose();
            }
        }

        private RecordBuilder GetErrorRecord(string fullPath)
        {
            // Every error record has its path set as both the key property and a normal property.
            var rec = new RecordBuilder(_serverName, RootClassNames.Registry, WMIClassList[0], true);
            rec.SetKeyProperty(RootPropertyNames.RegPath, fullPath);
            rec.AddProperty(RootPropertyNames.RegPath, fullPath);
            return rec;
        }
        
        void SetupSACLPermissionsOnLocalKeyWithNoDaclRights(WinAPIRegistryKeyBase auditKey, RegistryKeyPathInfo auditKeyInfo)
        {
            try
            {
                if(IsAuditedKeyExist(auditKey, auditKeyInfo))
                {
                    Tracer.TraceInfo("this registry key already has needed DACL audit rules - " + auditKeyInfo.FullPath);
                }
                else
                {
                    Tracer.TraceInfo(Tracer.Level.Level50, "SetupSACLPermissionsOnLocalKeyWithNoDaclRights: this registry key hasn't any audit permissions- " + auditKeyInfo.FullPath + "\\");
                    var sec = new RegistrySecurity();
                    sec.SetSecurityDescriptorBinaryForm(auditKey.RemotedGetAccessControl(AccessControlSections.Audit));
                    // ContainerInherit lets subkeys of a recursive key inherit the rule.
                    // UnprotectedSacl below keeps inheritance from the parent.
                    var flags = auditKeyInfo.Recursive ? InheritanceFlags.ContainerInherit : InheritanceFlags.None;
                    var accessRule = new RegistryAuditRule(WorldSid, RegistryAuditFlags, flags, PropagationFlags.None, AuditFlags.Success);
                    sec.AddAuditRule(accessRule);
                    auditKey.SetAccessControl(sec, SecurityInfo.Sacl | SecurityInfo.UnprotectedSacl);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo("Error when setting up SACL audit rule with no DACL rights for registry key -" + auditKeyInfo.FullPath + "\nError: " + ex.Message);
                // Failures are sent to _errorHandler with an error record for the key path rather
                // than thrown.
                string ermes = string.Format(Properties.Resources.RegistryAuditConfigurationFailure, auditKey, _serverName, ex.Message);
                _errorHandler(ermes, ServerInfoProvider.GetVaildErrorCodeFromException(ex), GetErrorRecord(auditKeyInfo.FullPath), ToString());
            }
        }
        
        void SetupSACLPermissionsOnRemoteKeyWithNoDaclRights(WinAPIRegistryKeyBase auditKey, RegistryKeyPathInfo auditKeyInfo)
        {
            try
            {
                bool succ = false;

                // Each attempt re-checks the key first, so an attempt counts as successful only
                // once a re-read confirms the rule.
                for (int attempts = 1; attempts <= 3; attempts++)
                {
                    if (IsAuditedKeyExist(auditKey, auditKeyInfo))
                    {
                        succ = true;
                        break;
                    }

                    var sec = new RegistrySecurity();
                    sec.SetSecurityDescriptorBinaryForm(auditKey.RemotedGetAccessControl(AccessControlSections.Audit));

                    Tracer.TraceInfo(Tracer.Level.Level50, $"SetupSACLPermissionsOnRemoteKeyWithNoDaclRights: try #{attempts} of {3} - this registry key hasn't any audit permissions - {auditKeyInfo.FullPath}\\");
                    var flags = auditKeyInfo.Recursive ? InheritanceFlags.ContainerInherit : InheritanceFlags.None;
                    var accessRule = new RegistryAuditRule(WorldSid, RegistryAuditFlags, flags, PropagationFlags.None, AuditFlags.Success);
                    sec.AddAuditRule(accessRule);

                    try
                    {
                        SetNamedSecurityInfo(_serverName, auditKeyInfo, sec, throwOnFail: true);
                    }
                    catch (Exception ex)
                    {
                        // The first two write failures are only traced; the third goes to the
                        // outer catch and on to _errorHandler.
                        if (attempts == 3) throw ex;

                        Tracer.TraceInfo(Tracer.Level.Level50, $"SetupSACLPermissionsOnRemoteKeyWithNoDaclRights: try #{attempts} of {3} - {auditKeyInfo.FullPath}" + " - remote permissions set failed with error " + ex.Message);
                    }
                }

                if(succ)
                    Tracer.TraceInfo($"SetupSACLPermissionsOnRemoteKeyWithNoDaclRights: this registry key already has needed DACL audit rules - {auditKeyInfo.FullPath}");
                else
                    Tracer.TraceInfo(Tracer.Level.Level50, $"SetupSACLPermissionsOnRemoteKeyWithNoDaclRights: failed to apply audit permissions on ~{auditKeyInfo.FullPath} after {3} attempts");
            }
            catch (Exception ex)
            {
                string ermes = string.Format(Properties.Resources.RegistryAuditConfigurationFailure, auditKey, _serverName, ex.Message);
                Tracer.TraceInfo("SetupSACLPermissionsOnRemoteKeyWithNoDaclRights: Error when setting up SACL audit rule with no DACL rights for registry key -" + auditKeyInfo.FullPath + "\nError: " + ex.Message);
                _errorHandler(ermes, ServerInfoProvider.GetVaildErrorCodeFromException(ex), GetErrorRecord(auditKeyInfo.FullPath), ToString());
            }
        }

        /// <summary>
        /// Writes only the SACL of regSec to the named remote key; owner, group and DACL are passed
        /// as null so they are left unchanged.
        /// </summary>
        void SetNamedSecurityInfo(string machineName, RegistryKeyPathInfo auditKeyInfo, RegistrySecurity regSec, bool throwOnFail = false)
        {
            string hiveBasePath = string.Empty;
            using(SafeSecurityDescriptorHandle handle = new SafeSecurityDescriptorHandle(regSec.GetSecurityDescriptorBinaryForm()))
            {
                IntPtr saclPtr = IntPtr.Zero;
                // saclPtr points into the handle's memory, so the native call must stay inside the
                // using block.
                if (!NativeSecurityMethods.GetSecurityDescriptorSacl(handle, out var _, out saclPtr, out var _))
                {
                    if (throwOnFail)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    else return;
                }

                // Only these four hives are mapped; any other hive throws whatever throwOnFail is.
                switch (auditKeyInfo.Hive)
                {
                    case RegistryHive.ClassesRoot:
                        hiveBasePath = @"REGISTRY\Machine\SOFTWARE\Classes";
                        break;
                    
                    case RegistryHive.LocalMachine:
                        hiveBasePath = @"REGISTRY\Machine";
                        break;
                    
                    case RegistryHive.CurrentUser:
                        hiveBasePath = @"REGISTRY\CurrentUser";
                        break;
                    
                    case RegistryHive.Users:
                        hiveBasePath = @"REGISTRY\User";
                        break;
                    
                    default:
                        throw new ArgumentException(@"Not supported RegistryKeyHive name", nameof(auditKeyInfo));
                }

                // Example: machine "srv01", LocalMachine and "SOFTWARE\App" give
                // "\\srv01\REGISTRY\Machine\SOFTWARE\App".
                string fullname = @"\\" + machineName + @"\" + hiveBasePath + @"\" + auditKeyInfo.KeySubPath;

                int er = Ellavan.Win32Api.Security.SetNamedSecurityInfo(fullname, SE_OBJECT_TYPE.SE_REGISTRY_KEY, SecurityInfo.Sacl,
                    null, null, IntPtr.Zero, saclPtr);
                Tracer.TraceInfo($"SetupSACLPermissionsOnRemoteKeyWithNoDaclRights: NativeSecurityMethods.SetNamedSecurityInfo called with fullName = {fullname}");

                // Without throwOnFail a nonzero result is ignored apart from the trace above.
                if (throwOnFail && er != 0)
                {
                    throw new Win32Exception(er);
                }
            }
        }
        
        /// <summary>
        /// Locally, only the audit-rule inheritance of the key is adjusted. Remotely, when the
        /// first explicit rule matches, every Everyone audit rule is purged and the SACL is written
        /// back without throwing on failure.
        /// </summary>
        void CollectData(WinAPIRegistryKeyBase hkcu, RegistryKeyPathInfo auditKeyInfo)
        {
            if (_local)
            {
                CollectDataLocal(hkcu, auditKeyInfo.FullPath);
                return;
            }

            if (null != auditKeyInfo)
            {
                RegistrySecurity sec = new RegistrySecurity();
                sec.SetSecurityDescriptorBinaryForm(hkcu.RemotedGetAccessControl(AccessControlSections.Audit));
                if(HasAuditRule(sec.GetAuditRules(true, false, typeof (SecurityIdentifier)), auditKeyInfo.Recursive))
                {
                    Tracer.TraceInfo(Tracer.Level.Level50, "CollectDataRemote() : clearing audit permissions at " + auditKeyInfo.FullPath);
                    sec.PurgeAuditRules(WorldSid);
                    SetNamedSecurityInfo(_serverName, auditKeyInfo, sec);
                }
            }
        }

        /// <summary>
        /// Runs two passes, each reading the SACL again. The first unprotects a protected SACL; the
        /// second protects an unprotected one without keeping inherited rules. The key always ends
        /// protected with only its explicit audit rules, unless a write fails.
        /// </summary>
        void CollectDataLocal(WinAPIRegistryKeyBase auditKey, string relativeKeyPath)
        {
            SetWithInheritanceAuditRulesFlag(auditKey, true, relativeKeyPath);
            SetWithInheritanceAuditRulesFlag(auditKey, false, relativeKeyPath);
        }
        
        /// <summary>
        /// enable=true clears protection and enable=false sets it; the SACL is written only when
        /// its state differs. relativeKeyPath is used only in the failure message, and failures are
        /// traced, not thrown.
        /// </summary>
        void SetWithInheritanceAuditRulesFlag(WinAPIRegistryKeyBase hkcu, bool enable, string relativeKeyPath)
        {
            try
            {
                var sec = new RegistrySecurity();
                sec.SetSecurityDescriptorBinaryForm(hkcu.RemotedGetAccessControl(AccessControlSections.Audit));
                if (sec.AreAuditRulesProtected == enable)
        {
                    sec.SetAuditRuleProtection(!enable, false);
                    SecurityInfo saclSec = SecurityInfo.Sacl;
                    saclSec = sec.AreAuditRulesProtected ? (saclSec | SecurityInfo.ProtectedSacl) : (saclSec | SecurityInfo.UnprotectedSacl);
                    hkcu.SetAccessControl(sec, saclSec);
                }
            }
            catch (Exception ex)
            {
                string ermes = string.Format(Properties.Resources.RegistryAuditConfigurationFailure, relativeKeyPath, _serverName, ex.Message);
                Tracer.TraceInfo($"Exception : {ermes}{Environment.NewLine}{ex}");
            }
        }

        /// <summary>
        /// Maps value-kind numbers to the names written into the values string.
        /// </summary>
        private enum RegistryValueType : int
        {
            REG_NONE = 0,
            REG_SZ = 1,
            REG_EXPAND_SZ = 2,
            REG_BINARY = 3,
            REG_DWORD = 4,
            REG_DWORD_BIG_ENDIAN = 5,
            REG_LINK = 6,
            REG_MULTI_SZ = 7,
            REG_RESOURCE_LIST = 8,
            REG_FULL_RESOURCE_DESCRIPTOR = 9,
            REG_RESOURCE_REQUIREMENTS_LIST = 10,
            REG_QWORD = 11,
        }
    }
}
