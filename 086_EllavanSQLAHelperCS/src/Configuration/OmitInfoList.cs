/*
 * Builds include and exclude filter lists from a configuration node. Two boolean flags come from
 * attributes. The "ExcludeList" and "IncludeList" children each yield one OmitValue per
 * grandchild, holding Application, Who and Workstation strings. A grandchild's "OmitAction"
 * attribute picks an action type, and the value is filed under each matching action key. Every
 * node read here is disposed once read, so the lists end up holding plain values and no nodes. A
 * null node leaves both flags false and every list empty.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class OmitInfoList
    {
        private bool _UseExclude;
        private bool _UseInclude;

        /// <summary>
        /// Both dictionaries hold a list for All, Logons, Reads, Changes, Backup and Dml up front, so
        /// lookups by these keys never miss even when the configuration is empty.
        /// </summary>
        public Dictionary<OmitActionType,List<IOmitValue>> IncludeList = new Dictionary<OmitActionType, List<IOmitValue>>() {
            { OmitActionType.All,new List<IOmitValue>()},
            { OmitActionType.Logons,new List<IOmitValue>()},
            { OmitActionType.Reads  ,new List<IOmitValue>()},
            { OmitActionType.Changes,new List<IOmitValue>()},
            { OmitActionType.Backup,new List<IOmitValue>()},
            { OmitActionType.Dml,new List<IOmitValue>()}
        };

        public Dictionary<OmitActionType, List<IOmitValue>> ExcludeList = new Dictionary<OmitActionType, List<IOmitValue>>() {
            { OmitActionType.All,new List<IOmitValue>()},
            { OmitActionType.Logons,new List<IOmitValue>()},
            { OmitActionType.Reads  ,new List<IOmitValue>()},
            { OmitActionType.Changes,new List<IOmitValue>()},
            { OmitActionType.Backup,new List<IOmitValue>()},
            { OmitActionType.Dml,new List<IOmitValue>()}
        };

        /// <summary>
        /// The instance takes ownership of the node, which is disposed as soon as the using block
        /// ends, so callers must not use it afterwards.
        /// </summary>
        public OmitInfoList(IACNode node)
        {
            if (null == node)
                return;
            using (node)
            {
                Initialize(node);
            }
        }

        public bool UseExclude
        {
            get
            {
                return _UseExclude;
            }
        }
        private void SetUseExclude(bool value)
        {
            _UseExclude = value;
        }

        public bool UseInclude
        {
            get
            {
                return _UseInclude;
            }
        }
        private void SetUseInclude(bool value)
        {
            _UseInclude = value;
        }

        private void Initialize(IACNode node)
        {
            // A missing attribute leaves its flag at the default false.
            IACNodeAttribute attr = node.CheckAttribute("UseExclude");
            if (null != attr)
            {
                SetUseExclude(attr.GetBool());
            }
            attr = node.CheckAttribute("UseInclude");
            if (null != attr)
            {
                SetUseInclude(attr.GetBool());
            }

            // The exclude list is read before the include list, and a missing child leaves that
            // dictionary's lists empty.
            IACNode nd = node.CheckChildByName("ExcludeList");
            if (null != nd)
            {
                using (nd)
                {
                    Initialize(nd, ExcludeList);
                }
            }
            nd = node.CheckChildByName("IncludeList");
            if (null != nd)
            {
                using (nd)
                {
                    Initialize(nd, IncludeList);
                }
            }

        }

        private void Initialize(IACNode node,Dictionary<OmitActionType, List<IOmitValue>> value)
        {
            // Each child is disposed after it is read, whether or not its action is recognized.
            foreach (IACNode ndV in node.ChildrenDict.Values)
            {
                using (ndV)
                {
                    OmitActionType act = InitializeAction(ndV);
                    // A child whose action string matches none of the recognized names maps to
                    // None and is skipped, so it adds nothing to any list.
                    if (OmitActionType.None != act)
                    {
                        IOmitValue val = InitializeNode(ndV);
                        InitializeValue(value,act, val);
                    }
                }
            }
        }

        /// <summary>
        /// A child without an OmitAction attribute counts as All. Matching is exact and
        /// case-sensitive: "ALL" and "DML" must be uppercase and the other names mixed case, so
        /// "all" or "Dml" yields None.
        /// </summary>
        private OmitActionType InitializeAction(IACNode node)
        {
            if (null == node)
                return OmitActionType.None;
            IACNodeAttribute attr = node.CheckAttribute("OmitAction");
            if (null == attr)
                return OmitActionType.All;
            switch (attr.GetString())
            {
                case "ALL":
                    return OmitActionType.All;
                case "Changes":
                    return OmitActionType.Changes;
                case "DML":
                    return OmitActionType.Dml;
                case "Backup":
                    return OmitActionType.Backup;
                case "Logons":
                    return OmitActionType.Logons;
                case "Reads":
                    return OmitActionType.Reads;
            }
            return OmitActionType.None;
        }

        private void InitializeValue(Dictionary<OmitActionType, List<IOmitValue>> oi,OmitActionType act, IOmitValue value)
        {
            // An entry lands in every list whose key is a flag contained in the action; an All
            // action therefore fills each list.
            foreach (var itm in oi)
            {
                if (!act.HasFlag(itm.Key))
                    continue;
                itm.Value.Add(value);
            }
        }

        private IOmitValue InitializeNode(IACNode node)
        {
            // InitializeAction already returns None for a null node, so the loop in Initialize
            // never passes null here.
            if (null == node)
                return null;

            IACNodeAttribute attr;
            // Attributes that are absent keep OmitValue's default empty strings, so an entry with
            // no attributes still has three non-null fields.
            OmitValue result = new OmitValue();
            IACNodeAttribute apl = node.CheckAttribute("Application");
            if (null != apl)
            {
                result.Application = apl.GetString();
            }
            IACNodeAttribute who = node.CheckAttribute("Who");
            if (null != who)
            {
                result.Who = who.GetString();
            }
            if (null != (attr = node.CheckAttribute("Workstation")))
            {
                result.Workstation = attr.GetString();
            }
            return result;
        }
    }
}
