/*
 * Reads user-interface omit rules for one host item from a configuration node tree into a set of
 * OmitRule values. Load walks from the root through the scope-items child, the child named by the
 * host item's ItemId and the UI omits child. LoadOmits then turns each child of the rule list into
 * a rule with an action, an account and a URL. A missing node on that path gives an empty set, and
 * a bad entry is logged and skipped without dropping the rest.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common.Loader;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common;
using Common.Logging;


namespace Ellavan.Spa.Core.Configurations.UIOmitsLoader
{
    internal partial class UIOmitsLoader : IContextLoader<IACNode, HashSet<OmitRule>>
    {
        private readonly HostItemKey _hostItemKey;
        private readonly OmitType _omitType;
        private readonly ILog _log;
        private string _uiOmitNodeName;
        private string _disabledNodeName;
        private bool _typeNotSet;

        /// <summary>
        /// OmitType.None is rejected before the null checks on log and hostItemKey, so it is the
        /// first error a caller sees when several arguments are bad.
        /// </summary>
        public UIOmitsLoader(HostItemKey hostItemKey, OmitType omitType, ILog log)
        {
            if (omitType == OmitType.None)
                throw new ArgumentException("Unknown type of omits.");
            _omitType = omitType;
            _typeNotSet = false;
            _log = Throw.IfNullElseReturn(log, "Parameter 'log' cannot be null.");
            _hostItemKey = Throw.IfNullElseReturn(hostItemKey, "Parameter 'hostItemKey' cannot be null.");
        }

        public HashSet<OmitRule> Load(IACNode rootNode)
        {
            // Runs before the tree walk because LoadOmits reads _uiOmitNodeName and
            // _disabledNodeName; each step uses ?. so a null root or absent child reaches
            // LoadOmits as null instead of throwing.
            InitNodeNames();
            using (var scopeItemsNode = rootNode?.CheckChildByName(SpaCollectorNode.ScopeItems.Name))
            using (var hostItemNode = scopeItemsNode?.CheckChildByName(_hostItemKey.ItemId))
            using (var uiOmitsNode = hostItemNode?.CheckChildByName(OmitNodeNames.UIOmitNodeName))
                return LoadOmits(uiOmitsNode);
        }
        private HashSet<OmitRule> LoadOmits(IACNode uiOmitsNode)
        {
            HashSet<OmitRule> retVal = new HashSet<OmitRule>();
            using (var omitsNode = uiOmitsNode?.CheckChildByName(_uiOmitNodeName))
            {
                // This attribute is read from the UI omits node itself, not from the rule list
                // child, and both must exist for any rule to load.
                var disabledNode = uiOmitsNode?.CheckAttribute(_disabledNodeName);
                if (omitsNode == null || disabledNode == null)
                {
                    LogWarning("Node '" + _uiOmitNodeName + "' was not found or specified incorrectly.");
                    return retVal;
                }
                // Rules are read only when this attribute is true; false returns the empty set
                // without a warning.
                if (!disabledNode.GetBool())
                    return retVal;
                foreach (var omitNode in omitsNode.GetChildrenDict())
                {
                    var actionNode = omitNode.Value.CheckAttribute(OmitNodeNames.ActionAttributeName);
                    OmitAction omitAction;
                    var actionName = actionNode?.GetString();
                    // Maps the action text: Exclude to All, ExcludeExceptViews to Change,
                    // ExcludeViews to Read; a missing attribute or any other text skips the entry.
                    switch (actionName)
                    {
                        case "Exclude":
                            omitAction = OmitAction.All;
                            break;
                        case "ExcludeExceptViews":
                            omitAction = OmitAction.Change;
                            break;
                        case "ExcludeViews":
                            omitAction = OmitAction.Read;
                            break;
                        default:
                            LogWarning(String.Format("Omit's node '{0}' has incorrect value of action attribute: '{1}'.", omitNode.Key, actionNode));
                            continue;
                    }

                    var accAttr = omitNode.Value.CheckAttribute(OmitNodeNames.AccountNameAttributeName);
                    var urlAttr = omitNode.Value.CheckAttribute(OmitNodeNames.URLAttributeName);

                    // Outer spaces and trailing slashes are removed, so ' site/sub// ' becomes
                    // 'site/sub'; a value of only slashes becomes empty and is rejected below.
                    string url = urlAttr?.GetString()?.Trim().TrimEnd('/', ' ');
                    string account = accAttr?.GetString()?.Trim();
                    if (string.IsNullOrEmpty(account))
                    {
                        LogWarning("Omit's node '" + omitNode.Key + "' has no '" + OmitNodeNames.AccountNameAttributeName + "' attribute or the attribute is empty.");
                        continue;
                    }
                    if (string.IsNullOrEmpty(url))
                    {
                        LogWarning("Omit's node '" + omitNode.Key + "' has no '" + OmitNodeNames.URLAttributeName + "' attribute or the attribute is empty.");
                        continue;
                    }
                    var rule = new OmitRule(omitAction, account, url);
                    retVal.Add(rule);
                }
            }
            return retVal;
        }
        private void LogWarning(string message)
        {
            // The warning is written only when the logger has warn level enabled.
            if (_log.IsWarnEnabled)
                _log.Warn(message);
        }
    }
}
