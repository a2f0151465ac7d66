/*
 * Reads a collector configuration tree of IACNode elements into a CTaskInfo, and a managed-object
 * node into ManagedObjectSettings. GetCollectorConfigurationFromNode checks the record and hands
 * off to GetCollectorSettings. That method fills the audit flags, enabled switches, scope entries,
 * Sit settings, omit records, thread, time and discovery tuning, the free-space value and software
 * provider settings, in that order, by calling the narrower readers below. Most readers treat a
 * missing optional child or attribute as "leave the target value alone or use a fallback", while
 * the Safe helpers trace a failed lookup and throw ApplicationException. Child nodes are released
 * through DisposeNode once their attributes are read.
 */
using Ellavan.AuditCore;
using Ellavan.WSA.Common;
using SCMLib.ConfServer;
using SCMLib.Impl;
using SCMLib.Omits;
using SCMLib.ServerAnalysis;
using SCMLib.TaskInfo.Version3;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;

namespace SCMLib.ConfigurationManagement
{
    /// <summary>
    /// Every member shown is static and keeps no state, so each call works only on the nodes and
    /// target objects passed to it.
    /// </summary>
    public class ConfigurationHelper
    {
        #region Configuration

        /// <summary>
        /// Entry point for loading a collector. cfgRecord must not be null. agentConfig may be
        /// null: it is used only as the fallback account for scope items whose own account settings
        /// ask for default credentials.
        /// </summary>
        internal static void GetCollectorConfigurationFromNode(CTaskInfo cTaskInfo, IACNode cfgRecord, IACNode agentConfig)
        {
            // Failing here gives a clear ArgumentNullException naming the parameter, instead of a
            // NullReferenceException deep inside GetCollectorSettings.
            if (cfgRecord == null)
                throw new ArgumentNullException("cfgRecord");

            GetCollectorSettings(cTaskInfo, cfgRecord, agentConfig);
        }

        #endregion

        #region Private util

        /// <summary>
        /// Fills taskInfoBase in a fixed order. The CollectorSettings and Configuration children
        /// are fetched through GetChildNodeSafe, so a failed fetch ends the whole load with
        /// ApplicationException. Every other section is looked up with CheckChildByName, and the
        /// code treats a null result as an absent section that leaves the matching CTaskInfo values
        /// as they were.
        /// </summary>
        internal static void GetCollectorSettings(CTaskInfo taskInfoBase, IACNode cfgRecord, IACNode agentConfig)
        {
            // collectorSettings stays open to the end of the method because the thread, time,
            // discovery, free-space, old MO name and software provider sections are all read from
            // it.
            IACNode collectorSettings = GetChildNodeSafe(cfgRecord, CollectorConfigDefinitions.CollectorSettings);
            IACNode configuration = GetChildNodeSafe(collectorSettings, CollectorConfigDefinitions.Configuration);

            // Audit flags come only from the attributes of the Configuration node, so that node is
            // disposed straight after and nothing later reads it.
            SetAuditFlags(configuration, taskInfoBase);
            DisposeNode(ref configuration);

            // The Enabled attribute of the record is read through GetXmlAttributeValue, so a
            // failing lookup is traced and turned into ApplicationException rather than leaving
            // CollectorEnabled unchanged.
            taskInfoBase.CollectorEnabled = GetXmlAttributeValue(cfgRecord, CollectorConfigDefinitions.Enabled).GetBool();

            // AgentEnabled is true when the AgentSettings node is missing. Otherwise it comes from
            // that node's Enabled attribute, read with true as the fallback value.
            IACNode agentNode = cfgRecord.CheckChildByName(CollectorConfigDefinitions.AgentSettings);
            if (agentNode != null)
                taskInfoBase.AgentEnabled = agentNode.GetAttributeBool(CollectorConfigDefinitions.Enabled, true);
            else
                taskInfoBase.AgentEnabled = true;
            DisposeNode(ref  agentNode);

            // Read with true as the fallback, so a record without this attribute still configures
            // auditing on servers.
            taskInfoBase.ConfigureAuditOnServers = cfgRecord.GetAttributeBool(CollectorConfigDefinitions.AuditOnServers, true);

            // The result of CheckChildByName is passed straight in, and GetScopeItemsFromNode
            // reads its ChildrenDict at once, so the ScopeItems section has to be present.
            // agentConfig supplies the credentials for items set to use default credentials.
            GetScopeItemsFromNode(cfgRecord.CheckChildByName(CollectorConfigDefinitions.ScopeItems), agentConfig, taskInfoBase);

            // With no Sit node, SitSettings keeps whatever values it already had.
            IACNode sitNode = cfgRecord.CheckChildByName(CollectorConfigDefinitions.SitSettings);
            if (sitNode != null)
                GetSitSettingsFromNode(sitNode, taskInfoBase);

            // Omit records are deserialised into OmitRecordConfiguration and flattened by
            // ConvertOmits into one string per excluded entry. The trace at Level50 joins them
            // with ';'. With no node, OmitActivityRecords is not touched.
            IACNode omitRecordsNode = cfgRecord.CheckChildByName(CollectorConfigDefinitions.OmitRecords);
            if (omitRecordsNode != null)
            {
                OmitRecordConfiguration omitson = CollectorConfigLoader.ReadType<OmitRecordConfiguration>(omitRecordsNode);
                taskInfoBase.OmitActivityRecords = ConvertOmits(omitson);

                Tracer.TraceFormatInfo(Tracer.Level.Level50, "Omitted object paths {0}",
                    string.Join(";", taskInfoBase.OmitActivityRecords)
                    );
            }

            // Custom thread limits apply only when the UseDefault attribute exists and is false.
            // If it is absent or true, ThreadLimits keeps its current value. When it is false,
            // MaxThreads is read without a null check, so the MaxThreadsVal attribute must then be
            // present.
            IACNode threadTuning = collectorSettings.CheckChildByName(CollectorConfigDefinitions.ThreadTuning);

            if (threadTuning != null)
            {
                IACNodeAttribute xaThreadTuning = threadTuning.CheckAttribute(CollectorConfigDefinitions.UseDefault);
                if ((xaThreadTuning != null) && (!xaThreadTuning.GetBool()))
                {
                    taskInfoBase.ThreadLimits = new SCMLib.Impl.ThreadLimits();
                    taskInfoBase.ThreadLimits.MaxThreads = threadTuning.CheckAttribute(CollectorConfigDefinitions.MaxThreadsVal).GetInt32();

                    taskInfoBase.ThreadLimits.Settings = new List<SectionToValue<int>>();

                    // Each Section member's name is tried as an attribute name. Only non-empty
                    // attributes are added, so Settings lists just the overridden sections. For
                    // example, an attribute named after one member with value "4" gives a single
                    // entry pairing that member with 4.
                    foreach (SCMLib.Impl.Section section in Enum.GetValues(typeof(Section)))
                    {
                        IACNodeAttribute attribute = threadTuning.CheckAttribute(section.ToString());
                        // attribute.Name is parsed back to Section with ignoreCase set to true,
                        // which maps the found attribute to the Section it was looked up by.
                        if (attribute != null && !attribute.Empty)
                            taskInfoBase.ThreadLimits.Settings.Add(new SectionToValue<int>((Section)Enum.Parse(typeof(Section), attribute.Name, true), attribute.GetInt32()));
                    }
                }
            }
            DisposeNode(ref threadTuning);

            // Follows the same UseDefault rule as thread tuning. Time tuning has no overall
            // maximum, only per-section values.
            IACNode timeTuning = collectorSettings.CheckChildByName(CollectorConfigDefinitions.TimeTuning);

            if (timeTuning != null)
            {
                IACNodeAttribute xaTimeTuning = timeTuning.CheckAttribute(CollectorConfigDefinitions.UseDefault);
                if ((xaTimeTuning != null) && (!xaTimeTuning.GetBool()))
                {
                    taskInfoBase.TimeLimits = new SCMLib.Impl.TimeLimits();
                    taskInfoBase.TimeLimits.Settings = new List<SectionToValue<int>>();

                    foreach (SCMLib.Impl.Section section in Enum.GetValues(typeof(Section)))
                    {
                        IACNodeAttribute attribute = timeTuning.CheckAttribute(section.ToString());
                        if (attribute != null && !attribute.Empty)
                            taskInfoBase.TimeLimits.Settings.Add(new SectionToValue<int>((Section)Enum.Parse(typeof(Section), attribute.Name, true), attribute.GetInt32()));
                    }
                }
            }
            DisposeNode(ref timeTuning);

            // When UseDefault is false, DiscoveryOptions starts again from
            // ServerDiscoveryOptions.Default. Each of the three attributes then overrides only its
            // own field, and any missing attribute keeps the Default value.
            IACNode discoveryTuning = collectorSettings.CheckChildByName(CollectorConfigDefinitions.DiscoveryTuning);
            if (discoveryTuning != null)
            {
                IACNodeAttribute xaDiscoveryTuning = discoveryTuning.CheckAttribute(CollectorConfigDefinitions.UseDefault);
                if ((xaDiscoveryTuning != null) && (!xaDiscoveryTuning.GetBool()))
                {
                    taskInfoBase.DiscoveryOptions = ServerDiscoveryOptions.Default;

                    IACNodeAttribute attr = discoveryTuning.CheckAttribute(CollectorConfigDefinitions.LsaRetryCount);
                    if (attr != null)
                        taskInfoBase.DiscoveryOptions.LsaOpenHandleRetryCount = attr.GetInt32();

                    attr = discoveryTuning.CheckAttribute(CollectorConfigDefinitions.SuspendMultiplier);
                    if (attr != null)
                        taskInfoBase.DiscoveryOptions.SuspendMultiplier = attr.GetInt32();

                    attr = discoveryTuning.CheckAttribute(CollectorConfigDefinitions.InitialSuspendMs);
                    if (attr != null)
                        taskInfoBase.DiscoveryOptions.InitialSuspendMs = attr.GetInt32();
                }
            }
            DisposeNode(ref discoveryTuning);


            // CriticalEmptySpace changes only when UseDefault is present and false and a
            // SpaceValue attribute exists. In every other case it keeps its current value.
            IACNode spaceCheck = collectorSettings.CheckChildByName(CollectorConfigDefinitions.FreeSpaceCheck);

            if (spaceCheck != null)
            {
                IACNodeAttribute xaEnabled = spaceCheck.CheckAttribute(CollectorConfigDefinitions.UseDefault);
                if ((xaEnabled != null) && (!xaEnabled.GetBool()))
                {
                    IACNodeAttribute xaValue = spaceCheck.CheckAttribute(CollectorConfigDefinitions.SpaceValue);
                    if (xaValue != null)
                        taskInfoBase.CriticalEmptySpace = xaValue.GetInt32();
                }
            }

            // The OldAgentMO attribute sits on the CollectorSettings node itself, not on a child.
            // When it is absent, OldMoName is left unchanged.
            IACNodeAttribute aMoAttr = collectorSettings.CheckAttribute(DataDefinitions.OldAgentMO);
            if (aMoAttr != null)
                taskInfoBase.OldMoName = aMoAttr.GetString();

            // When this node is absent, GetUserRegistryKeyRetrySettings is left as it was. The
            // branch that assigns the defaults in GetSoftwareProviderSettingsFromNode is reached
            // only when this node exists but has no retry child.
            IACNode swpSettings = collectorSettings.CheckChildByName(DataDefinitions.SoftwareProviderSettings);
            if (swpSettings != null)
            {
                GetSoftwareProviderSettingsFromNode(swpSettings, taskInfoBase);
                DisposeNode(ref swpSettings);
            }
        }

        /// <summary>
        /// Rebuilds the flag set from the node. Each flag in AuditType.AllSettings.Flags is added
        /// only if an attribute named after that flag exists and is true, so absent or false
        /// attributes leave the flag off. RegistryGeneral is then forced on whatever the node says.
        /// </summary>
        internal static void SetAuditFlags(IACNode node, CTaskInfo taskInfoBase)
        {
            // Clearing first makes the result reflect this node alone, rather than merging with
            // flags from an earlier load.
            taskInfoBase.Configuration.Audit.Flags.Clear();

            foreach (SCMLib.TaskInfo.Version3.ReportFlags flag in AuditType.AllSettings.Flags)
            {
                IACNodeAttribute nodeAttribute = node.CheckAttribute(flag.ToString());

                if (nodeAttribute != null)
                {
                    if (nodeAttribute.GetBool())
                        taskInfoBase.Configuration.Audit.Flags.Add(flag);
                }
            }

            // The Contains check keeps RegistryGeneral from being added twice when its attribute
            // already switched it on.
            if (!taskInfoBase.Configuration.Audit.Flags.Contains(SCMLib.TaskInfo.Version3.ReportFlags.RegistryGeneral))
            {
                taskInfoBase.Configuration.Audit.Flags.Add(SCMLib.TaskInfo.Version3.ReportFlags.RegistryGeneral);
            }
        }

        /// <summary>
        /// ActivityRecordCount falls back to 1000 when the metaInfo node has no such attribute.
        /// </summary>
        internal static void GetMetainfoFromNode(CTaskInfo taskInfoBase, IACNode metaInfo)
        {
            taskInfoBase.ActivityRecordCount = metaInfo.GetAttributeInt32(CollectorConfigDefinitions.ActivityRecordCount, 1000);
        }

        /// <summary>
        /// Fills settings from a managed-object node. NameGuid is the node's name. EnableAudit uses
        /// GetAttribute and the reporting child uses GetChildByName, unlike the optional sections,
        /// which use the Check variants and null tests. The reporting child is read with no null
        /// check, so it must exist.
        /// </summary>
        internal static void GetManagedObjectSettings(ManagedObjectSettings settings, IACNode moNode)
        {
            settings.NameGuid = moNode.Name;
            // The CheckAttribute result is used without a null test, so the MONameAttribute
            // attribute has to be present on every managed-object node.
            settings.NameUi = moNode.CheckAttribute(CollectorConfigDefinitions.MONameAttribute).GetString();
            settings.EnableAudit = moNode.GetAttribute(CollectorConfigDefinitions.Enabled).GetBool();

            // When account settings exist, a new AccountInfo marked DefaultAccount replaces
            // settings.AccountInfo. UserName and Password are set only when their attributes are
            // present, so a missing one keeps the AccountInfo default.
            IACNode moAccountSettings = moNode.GetChildByName(CollectorConfigDefinitions.MOAccountSettings);
            if (moAccountSettings != null)
            {
                AccountInfo info = new AccountInfo();
                info.DefaultAccount = true;

                IACNodeAttribute attribute = moAccountSettings.CheckAttribute(CollectorConfigDefinitions.MOAccountName);
                if (attribute != null)
                    info.UserName = attribute.GetString();

                attribute = moAccountSettings.CheckAttribute(CollectorConfigDefinitions.MOAccountPassword);
                if (attribute != null)
                    info.Password = attribute.GetString();

                settings.AccountInfo = info;
            }

            // MembershipEnabled changes only when both the membership node and its Enabled
            // attribute exist.
            IACNode membershipNode = moNode.CheckChildByName(CollectorConfigDefinitions.MembershipSettings);
            if (membershipNode != null)
            {
                IACNodeAttribute attrMembership = membershipNode.CheckAttribute(CollectorConfigDefinitions.Enabled);
                if (attrMembership != null)
                    settings.MembershipEnabled = attrMembership.GetBool();
            }
            DisposeNode(ref membershipNode);//Must be disposed because only attributes are read at this moment

            // GetEmailAddressList returns an empty list for a missing node, so AddRange then adds
            // nothing. AddRange appends to the existing list, so calling this twice on the same
            // settings repeats addresses.
            IACNode alertList = moNode.CheckChildByName(CollectorConfigDefinitions.AlertList);
            settings.EmailAddressList.AddRange(GetEmailAddressList(alertList));
            DisposeNode(ref alertList);

            // Both attachment flags fall back to false when their attributes are missing. If the
            // node itself is missing, they keep their current values.
            IACNode attachmentNode = moNode.CheckChildByName(CollectorConfigDefinitions.AttachmentSettings);
            if (attachmentNode != null)
            {
                settings.IsEmailAttachment = attachmentNode.GetAttributeBool(CollectorConfigDefinitions.IsAttached, false);
                settings.CompressAttachment = attachmentNode.GetAttributeBool(CollectorConfigDefinitions.IsCompressed, false);
            }

            IACNode reportingNode = moNode.GetChildByName(CollectorConfigDefinitions.ReportingSettings);
            settings.ReportingSettings = GetReportingSettingsFromNode(reportingNode);
        }

        /// <summary>
        /// Takes the variable by ref so the caller's copy is set to null after Dispose. A second
        /// call on the same variable, or a call with null, then does nothing.
        /// </summary>
        internal static void DisposeNode(ref IACNode node)
        {
            if (node != null)
            {
                node.Dispose();
                node = null;
            }
        }

        /// <summary>
        /// Collects SendTo values from alert-list children whose Enabled attribute is true.
        /// Children that are disabled, or enabled but have no SendTo, add nothing. For example,
        /// three children (one disabled, one enabled without SendTo, one enabled with SendTo) give
        /// a one-item list. A null node gives an empty list.
        /// </summary>
        internal static IList<string> GetEmailAddressList(IACNode alertListNode)
        {
            IList<string> addressList = new List<string>();
            if (alertListNode != null)
            {
                foreach (KeyValuePair<string, IACNode> emailPair in alertListNode.ChildrenDict)
                {
                    IACNodeAttribute attrEnabled = emailPair.Value.CheckAttribute(CollectorConfigDefinitions.Enabled);
                    if ((attrEnabled != null) && (attrEnabled.GetBool()))
                    {
                        IACNodeAttribute attSendTo = emailPair.Value.CheckAttribute(CollectorConfigDefinitions.SendTo);
                        if (attSendTo != null)
                            addressList.Add(attSendTo.GetString());
                    }

                    // Each child is disposed after it is read, whether or not it added an address.
                    emailPair.Value.Dispose();
                }
            }
            return addressList;
        }

        /// <summary>
        /// Enabled falls back to false when its attribute is missing. Each of the five integer
        /// settings below is overwritten only when its attribute is present, so the others keep
        /// their current values.
        /// </summary>
        internal static void GetSitSettingsFromNode(IACNode sitNode, CTaskInfo taskInfoBase)
        {
            taskInfoBase.SitSettings.Enabled = sitNode.GetAttributeBool(CollectorConfigDefinitions.Enabled, false);

            IACNodeAttribute attr = sitNode.CheckAttribute(CollectorConfigDefinitions.LtsCreationPeriod);
            if (attr != null)
            {
                taskInfoBase.SitSettings.LtsSessionCreationPeriod = attr.GetInt32();
            }

            attr = sitNode.CheckAttribute(CollectorConfigDefinitions.ZeroSessionUploadLimit);
            if (attr != null)
            {
                taskInfoBase.SitSettings.ZeroSessionUploadLimit = attr.GetInt32();
            }

            attr = sitNode.CheckAttribute(CollectorConfigDefinitions.ZeroSessionUploadQuorum);
            if (attr != null)
            {
                taskInfoBase.SitSettings.ZeroSessionUploadQuorum = attr.GetInt32();
            }

            attr = sitNode.CheckAttribute(CollectorConfigDefinitions.ZeroSessionServerLifetime);
            if (attr != null)
            {
                taskInfoBase.SitSettings.ZeroSessionServerLifetime = attr.GetInt32();
            }

            attr = sitNode.CheckAttribute(CollectorConfigDefinitions.ZeroSessionUploadDurationQuorum);
            if (attr != null)
            {
                taskInfoBase.SitSettings.ZeroSessionUploadDurationQuorum = attr.GetInt32();
            }
        }

        /// <summary>
        /// The null-conditional makes a null swpNode behave like a node with no retry child, so
        /// both cases end with the default retry settings. When the child exists, the early return
        /// skips the defaults, and the using block still disposes the child on that return.
        /// </summary>
        internal static void GetSoftwareProviderSettingsFromNode(IACNode swpNode, CTaskInfo taskInfoBase)
        {
            using (IACNode getUserRegistryKeyRetrySettingsNode = swpNode?
                .CheckChildByName(CollectorConfigDefinitions.SwpGetUserRegistryKeyRetrySettings))
            {
                if (getUserRegistryKeyRetrySettingsNode != null)
                {
                    ReasSoftwareProviderGetUserRegistryKeyRetrySettingsFromNode(getUserRegistryKeyRetrySettingsNode, taskInfoBase);
                    return;
                }
            }

            taskInfoBase.SoftwareProviderSettings.GetUserRegistryKeyRetrySettings =
                SCMLib.TaskInfo.Version3.SoftwareProviderSettings.DefaultGetUserRegistryKeyRetrySettings;
        }

        /// <summary>
        /// Each of the three retry values falls back on its own to the matching field of
        /// DefaultGetUserRegistryKeyRetrySettings, so a node that has only some attributes mixes
        /// read values with defaults.
        /// </summary>
        internal static void ReasSoftwareProviderGetUserRegistryKeyRetrySettingsFromNode(IACNode sitNode, CTaskInfo taskInfoBase)
        {
            IACNodeAttribute totalTimeoutAttr = sitNode.CheckAttribute(CollectorConfigDefinitions.SwpTotalTimeout);
            if (totalTimeoutAttr != null)
            {
                taskInfoBase.SoftwareProviderSettings.GetUserRegistryKeyRetrySettings.TotalTimeout = totalTimeoutAttr.GetInt32();
            }
			else
			{
                taskInfoBase.SoftwareProviderSettings.GetUserRegistryKeyRetrySettings.TotalTimeout =
                    SCMLib.TaskInfo.Version3.SoftwareProviderSettings.DefaultGetUserRegistryKeyRetrySettings.TotalTimeout;
			}

            IACNodeAttribute initialTimeoutAttr = sitNode.CheckAttribute(CollectorConfigDefinitions.SwpInitialTimeout);
            if (initialTimeoutAttr != null)
            {
                taskInfoBase.SoftwareProviderSettings.GetUserRegistryKeyRetrySettings.InitialTimeout = initialTimeoutAttr.GetInt32();
            }
            else
            {
                taskInfoBase.SoftwareProviderSettings.GetUserRegistryKeyRetrySettings.InitialTimeout =
                    SCMLib.TaskInfo.Version3.SoftwareProviderSettings.DefaultGetUserRegistryKeyRetrySettings.InitialTimeout;
            }

            // The multiplier is parsed with invariant culture and AllowDecimalPoint only. "1.5"
            // gives 1.5, while "1,5", "-2", "1e3" or text with surrounding spaces fail to parse
            // and the default multiplier is used.
            string timeoutMultiplierStr = sitNode.CheckAttribute(CollectorConfigDefinitions.SwpTimeoutMultiplier)?.GetString();
            if (timeoutMultiplierStr != null
                && double.TryParse(timeoutMultiplierStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double multiplier))
            {
                taskInfoBase.SoftwareProviderSettings.GetUserRegistryKeyRetrySettings.TimeoutMultiplier = multiplier;
            }
            else
            {
                taskInfoBase.SoftwareProviderSettings.GetUserRegistryKeyRetrySettings.TimeoutMultiplier =
                    SCMLib.TaskInfo.Version3.SoftwareProviderSettings.DefaultGetUserRegistryKeyRetrySettings.TimeoutMultiplier;
            }
        }

        /// <summary>
        /// Starts from a new ReportingSettings and overrides one field per attribute that is
        /// present. The user name and password come from the MOAccountName and MOAccountPassword
        /// attributes, so they match the attribute names used for account settings elsewhere in
        /// this class.
        /// </summary>
        internal static ReportingSettings GetReportingSettingsFromNode(IACNode reportingNode)
        {
            ReportingSettings settings = new ReportingSettings();

            IACNodeAttribute attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.Enabled);
            if (attr != null)
                settings.Enabled = attr.GetBool();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.Database);
            if (attr != null)
                settings.Database = attr.GetString();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.MOAccountPassword);
            if (attr != null)
                settings.Password = attr.GetString();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.SqlServerInstance);
            if (attr != null)
                settings.SqlServerInstance = attr.GetString();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.UseDefault);
            if (attr != null)
                settings.UseDefault = attr.GetBool();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.MOAccountName);
            if (attr != null)
                settings.UserName = attr.GetString();


            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.WindowsAuthentication);
            if (attr != null)
                settings.WindowsAuthentication = attr.GetBool();

            return settings;
        }

        /// <summary>
        /// Reads the same attributes as GetReportingSettingsFromNode except UseDefault, so
        /// UseDefault keeps the value a new ReportingSettings has.
        /// </summary>
        internal static ReportingSettings GetCommonReportingSettingsFromNode(IACNode reportingNode)
        {
            ReportingSettings settings = new ReportingSettings();

            IACNodeAttribute attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.Enabled);
            if (attr != null)
                settings.Enabled = attr.GetBool();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.Database);
            if (attr != null)
                settings.Database = attr.GetString();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.MOAccountPassword);
            if (attr != null)
                settings.Password = attr.GetString();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.SqlServerInstance);
            if (attr != null)
                settings.SqlServerInstance = attr.GetString();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.MOAccountName);
            if (attr != null)
                settings.UserName = attr.GetString();

            attr = reportingNode.CheckAttribute(CollectorConfigDefinitions.WindowsAuthentication);
            if (attr != null)
                settings.WindowsAuthentication = attr.GetBool();

            return settings;
        }

        /// <summary>
        /// Rebuilds the scan targets. Each child of the scope node is handled according to its node
        /// type: a single server, an IP range or a directory container. Any other type is skipped.
        /// Each valid item becomes one WindowsEntry for the Windows platform, added to both
        /// EntryList (with its credentials) and EntryDisplayInfo (with its type, display name and
        /// child key). An exception inside an item is traced and skips only that item.
        /// </summary>
        internal static void GetScopeItemsFromNode(IACNode scopeNode, IACNode auditingAccount, CTaskInfo taskInfoBase)
        {
            IDictionary<string, IACNode> childDict = scopeNode.ChildrenDict;
            // Both collections are cleared together so they always describe the same set of
            // entries.
            taskInfoBase.EntryList.Clear();
            taskInfoBase.EntryDisplayInfo.Clear();

            foreach (var pair in childDict)
            {
                if (pair.Value.GetNodeType() == DataDefinitions.ServerItem)
                {
                    // A server item needs WhatAttr. Its text becomes the computer name source and
                    // also the display name. Without WhatAttr the item is skipped and the child is
                    // not disposed here.
                    IACNodeAttribute attAddress = pair.Value.CheckAttribute(CollectorConfigDefinitions.WhatAttr);

                    if (attAddress != null)
                    {
                        try
                        {
                            sessioninterfaces.ComputerCollectionTypes.ComputerNameSource source = new sessioninterfaces.ComputerCollectionTypes.ComputerNameSource(attAddress.GetString());
                            sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject entryEnabledFor = sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject.CreateDiscoverySharedObject(sessioninterfaces.ComputerCollectionTypes.PlatformCollection.DefaulCollection[(int)sessioninterfaces.ComputerCollectionTypes.Platform.Windows], source);
                            NetworkCredential credentialsFor = GetCredentialsFrom(pair.Value, auditingAccount);

                            WindowsEntry entryFor = new WindowsEntry(entryEnabledFor);

                            taskInfoBase.EntryList.Add(entryFor, credentialsFor);
                            taskInfoBase.EntryDisplayInfo.Add(entryFor, new ItemDisplayInfo(DataDefinitions.ServerItem, attAddress.GetString(), pair.Key));
                        }
                        catch (Exception ex)
                        {
                            Tracer.TraceFormatInfo("Not valid element in configuration xml {0}", ex);
                        }

                        // Disposal comes after the try/catch, so the child is released whether or
                        // not its entry was built.
                        pair.Value.Dispose();
                    }
                }
                else if (pair.Value.GetNodeType() == DataDefinitions.RangeItem)
                {
                    // A range needs both StartAttr and EndAttr, while WhatAttr is only the
                    // optional display name. IPAddress.Parse throws on text that is not an
                    // address, and the catch below then drops the whole range item.
                    IACNodeAttribute attStart = pair.Value.CheckAttribute(CollectorConfigDefinitions.StartAttr);
                    IACNodeAttribute attEnd = pair.Value.CheckAttribute(CollectorConfigDefinitions.EndAttr);
                    IACNodeAttribute attDisplayName = pair.Value.CheckAttribute(CollectorConfigDefinitions.WhatAttr);

                    if (attStart != null && attEnd != null)
                    {
                        try
                        {
                            sessioninterfaces.ComputerCollectionTypes.IPRange range = new sessioninterfaces.ComputerCollectionTypes.IPRange();
                            range.StartIP = new sessioninterfaces.ComputerCollectionTypes.IP(IPAddress.Parse(attStart.GetString()));
                            range.EndIP = new sessioninterfaces.ComputerCollectionTypes.IP(IPAddress.Parse(attEnd.GetString()));

                            sessioninterfaces.ComputerCollectionTypes.IPRangeSource source = new sessioninterfaces.ComputerCollectionTypes.IPRangeSource();
                            source.IncludeRange = range;

                            // Each omit child that has both bounds becomes an exclude range, and
                            // children missing either bound are skipped. A malformed omit address
                            // throws through to the outer catch, so the whole range item is lost,
                            // not just that omit entry.
                            IACNode omitRangesNode = pair.Value.CheckChildByName(CollectorConfigDefinitions.ScopeOmitRanges);

                            if (omitRangesNode != null)
                            {
                                foreach (KeyValuePair<string, IACNode> omitPair in omitRangesNode.ChildrenDict)
                                {
                                    IACNodeAttribute attStartOmit = omitPair.Value.CheckAttribute(CollectorConfigDefinitions.StartAttr);
                                    IACNodeAttribute attEndOmit = omitPair.Value.CheckAttribute(CollectorConfigDefinitions.EndAttr);

                                    if (attStartOmit != null && attEndOmit != null)
                                    {
                                        sessioninterfaces.ComputerCollectionTypes.IPRange omitRange = new sessioninterfaces.ComputerCollectionTypes.IPRange();

                                        omitRange.StartIP = new sessioninterfaces.ComputerCollectionTypes.IP(IPAddress.Parse(attStartOmit.GetString()));
                                        omitRange.EndIP = new sessioninterfaces.ComputerCollectionTypes.IP(IPAddress.Parse(attEndOmit.GetString()));

                                        source.ExcludeRanges.Add(omitRange);
                                    }
                                    omitPair.Value.Dispose();
                                }
                            }

                            sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject entryEnabledFor = sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject.CreateDiscoverySharedObject(sessioninterfaces.ComputerCollectionTypes.PlatformCollection.DefaulCollection[(int)sessioninterfaces.ComputerCollectionTypes.Platform.Windows], source);
                            NetworkCredential credentialsFor = GetCredentialsFrom(pair.Value, auditingAccount);

                            WindowsEntry entryFor = new WindowsEntry(entryEnabledFor);
                            taskInfoBase.EntryList.Add(entryFor, credentialsFor);
                            // A range without WhatAttr gets an empty display name.
                            taskInfoBase.EntryDisplayInfo.Add(entryFor, new ItemDisplayInfo(DataDefinitions.RangeItem, attDisplayName != null ? attDisplayName.GetString() : string.Empty, pair.Key));
                        }
                        catch (Exception ex)
                        {
                            Tracer.TraceFormatInfo("Not valid element in configuration xml {0}", ex);
                        }

                        pair.Value.Dispose();
                    }
                }
                else if (pair.Value.GetNodeType() == CollectorConfigDefinitions.ADContainerItemNodeName)
                {
                    // The child is deserialised with CollectorConfigLoader.ReadType. It is used
                    // only when CanonicalName is not blank and ComputerType is not -1. PageSize
                    // and Timeout of 0 leave the source's own values. Timeout is in seconds, so 30
                    // becomes a 30-second TimeSpan. Excludes are copied only when Omits.UseExclude
                    // is set.
                    ADContainterItem item = CollectorConfigLoader.ReadType<ADContainterItem>(pair.Value);
                    if (!string.IsNullOrWhiteSpace(item.CanonicalName) && item.ComputerType != -1)
                    {
                        try
                        {
                            sessioninterfaces.ComputerCollectionTypes.ADContainerSource source = new sessioninterfaces.ComputerCollectionTypes.ADContainerSource()
                            {
                                CanonicalName = item.CanonicalName,
                                ComputerType = (sessioninterfaces.ComputerCollectionTypes.ComputerType)item.ComputerType
                            };

                            source.Asynchronous = item.Asynchronous;

                            if (item.PageSize != 0)
                                source.PageSize = item.PageSize;

                            if (item.Timeout != 0)
                                source.Timeout = TimeSpan.FromSeconds(item.Timeout);

                            if (item.Omits.UseExclude)
                            {
                                source.ExcludeContainers = item.Omits.GetExcludedContainers();
                                source.ExcludeServers = item.Omits.GetExcludedComputers();
                            }

                            sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject entryEnabledFor = sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject.CreateDiscoverySharedObject(sessioninterfaces.ComputerCollectionTypes.PlatformCollection.DefaulCollection[(int)sessioninterfaces.ComputerCollectionTypes.Platform.Windows], source);
                            NetworkCredential credentialsFor = GetCredentialsFrom(pair.Value, auditingAccount);

                            WindowsEntry entryFor = new WindowsEntry(entryEnabledFor);
                            taskInfoBase.EntryList.Add(entryFor, credentialsFor);
                            taskInfoBase.EntryDisplayInfo.Add(entryFor, new ItemDisplayInfo(DataDefinitions.ADContainerItem, item.ItemName, pair.Key));
                        }
                        catch (Exception ex)
                        {
                            Tracer.TraceFormatInfo("Not valid element in configuration xml {0}", ex);
                        }
                    }

                    // Outside the validity check, so the container child is disposed even when it
                    // was skipped.
                    pair.Value.Dispose();
                }
            }
        }

        /// <summary>
        /// Picks the credentials for one scope item. If the item's own MOAccountSettings says not
        /// to use default credentials, its own name and password are used. Otherwise the fallback
        /// account node's values are used, and when that node is null an empty NetworkCredential is
        /// returned. The item's MOAccountSettings child is fetched with GetChildByName and used
        /// without a null check.
        /// </summary>
        private static NetworkCredential GetCredentialsFrom(IACNode scopeNode, IACNode moAccountNode)
        {
            NetworkCredential credentials = new NetworkCredential();

            IACNode itemAccountNode = scopeNode.GetChildByName(CollectorConfigDefinitions.MOAccountSettings);

            if (!itemAccountNode.GetAttributeBool(CollectorConfigDefinitions.UseDefaultCredentials))
            {
                credentials.Password = itemAccountNode.GetAttributeString(CollectorConfigDefinitions.MOAccountPassword);
                credentials.UserName = itemAccountNode.GetAttributeString(CollectorConfigDefinitions.MOAccountName);
            }
            else if (moAccountNode != null)
            {
                credentials.Password = moAccountNode.GetAttributeString(CollectorConfigDefinitions.MOAccountPassword);
                credentials.UserName = moAccountNode.GetAttributeString(CollectorConfigDefinitions.MOAccountName);
            }

            return credentials;
        }
        /// <summary>
        /// Returns an empty list when omitsObject is null, UseExclude is false, or ExcludeList is
        /// null or empty. Otherwise each excluded entry is turned into one line by BuildOmitLine,
        /// with "User" as the first argument plus its Who, What and Where.
        /// </summary>
        internal static List<string> ConvertOmits(OmitRecordConfiguration omitsObject)
        {
            if (omitsObject != null)
            {
                if (omitsObject.UseExclude)
                    if (omitsObject.ExcludeList?.Count > 0)
                        return omitsObject.ExcludeList.Select(a => SCMLib.Omits.OmitReportEntry.BuildOmitLine("User", a.Who, a.What, a.Where)).ToList();
            }

            return new List<string>();
        }

        #region Node support

        /// <summary>
        /// Overload for callers that do not need to know whether the child was created.
        /// </summary>
        static IACNode GetOrAddChild(IACNode node, string childName)
        {
            bool created;
            return GetOrAddChild(node, childName, out created);
        }

        /// <summary>
        /// Returns the existing child when CheckChildByName finds one. Otherwise it adds the child
        /// and sets created to true, so the caller can tell a new node from an existing one.
        /// </summary>
        static IACNode GetOrAddChild(IACNode node, string childName, out bool created)
        {
            created = false;
            IACNode child = node.CheckChildByName(childName);
            if (child == null)
            {
                child = node.AddChild(childName);
                created = true;
            }

            return child;
        }

        /// <summary>
        /// Wraps GetChildByName so that any failure is traced with the child name and replaced by
        /// ApplicationException carrying the collector-settings error text. The original exception
        /// is kept only in the trace.
        /// </summary>
        static IACNode GetChildNodeSafe(IACNode node, string childName)
        {
            IACNode result = null;
            try
            {
                result = node.GetChildByName(childName);
            }
            catch (Exception ex)
            {
                DisposeNode(ref result);
                Tracer.TraceFormatInfo("ConfigurationHelper.GetChildNodeSafe(node, {0}) EX {1}", childName, ex);
                throw new ApplicationException(Properties.Resources.ConfigServCollectorSettingsError);
            }

            return result;
        }

        /// <summary>
        /// On failure the passed node is disposed before the exception is raised. Because node is
        /// not a ref parameter, only this method's copy becomes null; the caller's variable still
        /// refers to the disposed node.
        /// </summary>
        static IACNode GetParentNodeSafe(IACNode node)
        {
            IACNode result;
            try
            {
                result = node.GetParent();
            }
            catch (Exception ex)
            {
                // The name is captured before DisposeNode runs because the trace needs it after
                // the node has been disposed.
                string nodeName = node.Name;
                DisposeNode(ref node);
                Tracer.TraceFormatInfo("ConfigurationHelper.GetParentNode({0}) EX {1}", nodeName, ex);
                throw new ApplicationException(Properties.Resources.ConfigServCollectorSettingsError);
            }

            return result;
        }

        /// <summary>
        /// Any exception from the Attributes indexer is traced with the attribute and node names
        /// and rethrown as ApplicationException, so a failed lookup ends the configuration load.
        /// </summary>
        static IACNodeAttribute GetXmlAttributeValue(IACNode node, string attribute)
        {
            IACNodeAttribute result;
            try
            {
                result = node.Attributes[attribute];
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("ConfigurationHelper.GetXmlAttributeValue(node, {0}) for node {1} EX {2}", attribute, node.Name, ex);
                throw new ApplicationException(Properties.Resources.ConfigServCollectorSettingsError);
            }

            return result;
        }
        #endregion

        #endregion
    }
}
