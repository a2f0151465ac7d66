/*
 * Reads a collector's settings from a tree of IACNode configuration nodes into a
 * CollectorConfiguration, and writes part of them back. Build combines three sources. The managed
 * object supplies the enabled flag and the default account. The collector node supplies the
 * audit-target flags. The scope item supplies the item name, its own account, connection settings
 * and the include and exclude lists. Update writes the enabled flag, credentials and timeout back
 * under the collector node.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.Vma.Common.Configurations {
    public static class CollectorConfigurationBuilder {
        /// <summary>
        /// All three nodes must be non-null. Each child node opened here is disposed when its using
        /// block ends, so the result holds only the values read and no node references.
        /// </summary>
        public static CollectorConfiguration Build(IACNode managedObjectNode, IACNode collectorNode, IACNode scopeItemNode)
        {
            var result = new CollectorConfiguration();

            if (managedObjectNode == null)
            {
                throw new ArgumentNullException(nameof(managedObjectNode));
            }

            if (collectorNode == null)
            {
                throw new ArgumentNullException(nameof(collectorNode));
            }

            if (scopeItemNode == null)
            {
                throw new ArgumentNullException(nameof(scopeItemNode));
            }

            // The managed object's RequestorSettings child holds the default account. Its
            // AuditedSystems child, narrowed by CollectorConfigStorePaths.CollectorGuid, holds
            // this collector's settings. The scope item has its own RequestorSettings and an
            // AuditConfiguration child that the code treats as possibly null.
            using (var requestorSettings = managedObjectNode.GetChildByName(CommonConfigStorePaths.AccountInfoSettingsRootName))
            using (var auditedSystems = managedObjectNode.GetChildByName(CommonConfigStorePaths.AuditedSystemsRootName))
            using (var collectorSettings = auditedSystems.GetChildByName(CollectorConfigStorePaths.CollectorGuid))
            using (var specificAuditItemSettings = scopeItemNode.GetChildByName(CommonConfigStorePaths.AccountInfoSettingsRootName))
            using (var auditConfigurationNode = scopeItemNode.CheckChildByName(CollectorConfigStorePaths.AuditConfigurationRootName))
            {
                // The non-short-circuit & reads both flags and enables the provider only when both
                // are true: collector Enabled true with managed object Enabled false gives false.
                result.CommonConfiguration.ProviderEnabled = collectorSettings.GetAttributeBool(CommonConfigStorePaths.AuditedSystemEnabledAttribute) & managedObjectNode.GetAttributeBool(CommonConfigStorePaths.ManagedObjectEnableAttribute);

                // ItemValue and ServerName both come from the scope item's Name attribute, so they
                // hold the same string.
                result.AuditConfiguration.ItemValue = scopeItemNode.GetAttributeString(CommonConfigStorePaths.ScopeItemAuditItemAttribute);
                result.AuditConfiguration.ServerName = scopeItemNode.GetAttributeString(CommonConfigStorePaths.ScopeItemAuditItemAttribute);

                // The default appears twice: GetAttributeInt32 falls back to it for a missing
                // attribute, and ?? falls back to it for a missing AuditConfiguration node.
                result.AuditConfiguration.ConnectionTimeout =
                    auditConfigurationNode?.GetAttributeInt32(CollectorConfigStorePaths.AuditConfigurationConnectionTimeoutAttribute,
                    result.AuditConfiguration.DefaultConnectionTimeout) ?? result.AuditConfiguration.DefaultConnectionTimeout;

                // A missing node or a missing attribute both leave the warning on.
                result.AuditConfiguration.LogUnsupportedEventWarning = auditConfigurationNode?.GetAttributeBool(
                    CollectorConfigStorePaths.LogUnsupportedEventWarning, true) ?? true;

                if (auditConfigurationNode != null)
                {
                    // The mask is assigned only when the attribute exists; otherwise it keeps the
                    // value the new configuration started with.
                    var node = auditConfigurationNode.CheckAttribute("SslProtocolMask");
                    if (node != null)
                        result.AuditConfiguration.SslProtocolMask = node.GetInt32();
                }

                // When the scope item's UseDefaultAccount is true, credentials come from the
                // managed object's RequestorSettings; otherwise they come from the scope item's
                // own. Both nodes are disposed by the enclosing usings, so requester must not be
                // kept past this block.
                var requester = specificAuditItemSettings.GetAttributeBool(CommonConfigStorePaths.UseDefaultAccountAttrb) ? requestorSettings : specificAuditItemSettings;

                result.AuditConfiguration.UserName = requester.GetAttributeString(CommonConfigStorePaths.UserNameAttrb);
                // Update passes the in-memory password through the same Utils.Convert call when
                // writing it.
                result.AuditConfiguration.Password = Utils.Convert(requester.GetAttributeString(CommonConfigStorePaths.PasswordAttrb));

                if (collectorNode != null)
                {
                    using (var auditTargets =
                        collectorNode.CheckChildByName(CollectorConfigStorePaths.MOAuditConfigurationAuditTargetName))
                    {
                        if (auditTargets != null)
                        {
                            // A target is set only when its attribute exists and is true; a
                            // missing attribute counts as false. Targets are only ever set here,
                            // never cleared.
                            if (auditTargets.CheckAttribute(CollectorConfigStorePaths.MOAuditConfigurationAuditTargetLogonName)?.GetBool() ??
                                false)
                            {
                                result.CommonConfiguration.AuditTargets.SetTarget(AuditTarget.LOGON);
                            }

                            if (auditTargets.CheckAttribute(CollectorConfigStorePaths.MOAuditConfigurationAuditTargetFailedLogonName)?.GetBool() ??
                                false)
                            {
                                result.CommonConfiguration.AuditTargets.SetTarget(AuditTarget.FAILED_LOGON);
                            }

                            if (auditTargets.CheckAttribute(CollectorConfigStorePaths.MOAuditConfigurationAuditTargetUserDirectory)?.GetBool() ??
                                false)
                            {
                                result.CommonConfiguration.AuditTargets.SetTarget(AuditTarget.USER_DIRECTORY);
                            }
                        }
                    }

                    using (var omitDataList =
                        scopeItemNode.CheckChildByName(CollectorConfigStorePaths.MOAuditConfigurationOmitDataListName))
                    {
                        if (omitDataList != null)
                        {
                            // Shared reader for both lists. A list is read only if its enabled
                            // attribute is true and the named child exists. Each child record adds
                            // one OmitRecord; ObjectType or ObjectPath is null when its attribute
                            // is missing, and records are appended without deduplication.
                            Action<List<AuditConfiguration.OmitRecord>, string, string> readOmittedRecords = (records, enabledAttributeName, childNodeName) =>
                            {
                                if (omitDataList.CheckAttribute(enabledAttributeName)?.GetBool() ?? false)
                                {
                                    using (var includeListNode = omitDataList.CheckChildByName(childNodeName))
                                    {
                                        if (includeListNode == null)
                                        {
                                            return;
                                        }

                                        foreach (var record in includeListNode.ChildrenDict.Values)
                                        {
                                            // Each record node is disposed right after its two
                                            // attributes are read.
                                            using (record)
                                            {
                                                var objectType = record.CheckAttribute(CollectorConfigStorePaths.MOAuditConfigurationOmitObjectTypeAttributeName)?.GetString();
                                                var path = record.CheckAttribute(CollectorConfigStorePaths.MOAuditConfigurationOmitWhatAttributeName)?.GetString();

                                                records.Add(new AuditConfiguration.OmitRecord
                                                {
                                                    ObjectType = objectType,
                                                    ObjectPath = path
                                                });
                                            }
                                        }
                                    }
                                }
                            };

                            // Include entries go to DontOmitRecords and exclude entries to
                            // OmitRecords. For example, an enabled include list with two records
                            // and a disabled exclude list yield two DontOmitRecords and no
                            // OmitRecords.
                            readOmittedRecords(result.AuditConfiguration.DontOmitRecords, CollectorConfigStorePaths.MOAuditConfigurationIncludeListEnabledAttributeName, CollectorConfigStorePaths.MOAuditConfigurationIncludeListName);
                            readOmittedRecords(result.AuditConfiguration.OmitRecords, CollectorConfigStorePaths.MOAuditConfigurationExcludeListEnabledAttributeName, CollectorConfigStorePaths.MOAuditConfigurationExcludeListName);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Persists only ProviderEnabled, UserName, Password and ConnectionTimeout. Audit targets,
        /// omit lists, SslProtocolMask and the warning flag are not written. Enabled goes on
        /// collectorNode itself; the other three go on its AuditConfiguration child.
        /// </summary>
        public static void Update(IACNode collectorNode, CollectorConfiguration config)
        {
            using (var node = NodeUtils.TryGetChildNode(collectorNode, CollectorConfigStorePaths.AuditConfigurationRootName))
            {
                collectorNode.SetAttribute(CommonConfigStorePaths.AuditedSystemEnabledAttribute, config.CommonConfiguration.ProviderEnabled);

                // The child is given the AuditConfiguration node type before its attributes are
                // written.
                node.SetType(CollectorConfigNodeTypes.AuditConfiguration);

                node.SetAttribute(CollectorConfigStorePaths.AuditConfigurationUserNameAttribute,
                    config.AuditConfiguration.UserName);
                node.SetAttribute(CollectorConfigStorePaths.AuditConfigurationPasswordAttribute,
                    Utils.Convert(config.AuditConfiguration.Password));
                node.SetAttribute(CollectorConfigStorePaths.AuditConfigurationConnectionTimeoutAttribute,
                    config.AuditConfiguration.ConnectionTimeout);
            }
        }
    }
}
