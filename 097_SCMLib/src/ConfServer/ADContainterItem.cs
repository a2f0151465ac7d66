/*
 * Holds the settings of one Active Directory audit item (a container or computer name plus paging,
 * timeout and async options) and the list of objects to leave out of it. The members marked with
 * TranslateMember are the ones the tree translator reads and writes, because CollectorConfigLoader
 * builds it with MemberFiltering.MarkedFieldsOnly. The unmarked IsContainer and IsComputer helpers
 * classify each omit entry by its Type text. GetExcludedContainers and GetExcludedComputers use
 * them to split the exclude list into plain name lists.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using SCMLib.ConfServer.TreeTranslator;

namespace SCMLib.ConfServer
{
    internal class ADContainterItem
    {
        private string m_itemName = string.Empty;
        private string m_canonicalName;
        private bool m_async;
        private int m_pageSize;
        private int m_timeout;
        /// <summary>
        /// Starts at -1 rather than 0, so an item whose type was never assigned keeps -1.
        /// </summary>
        private int m_computerType = -1;

        /// <summary>
        /// An item's own omits start with UseExclude false, whereas a bare ADContainterOmits
        /// defaults to true.
        /// </summary>
        private ADContainterOmits m_omits = new ADContainterOmits { UseExclude = false };

        public ADContainterItem()
        { }

        /// <summary>
        /// Container or computer distinguishedName
        /// </summary>
        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve, TranslateName = "audit_item_value")]
        public string ItemName
        {
            get { return m_itemName; }
            set { m_itemName = value; }
        }

        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public string CanonicalName
        {
            get { return m_canonicalName; }
            set { m_canonicalName = value; }
        }

        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public int ComputerType
        {
            get { return m_computerType; }
            set { m_computerType = value; }
        }

        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public bool Asynchronous
        {
            get { return m_async; }
            set { m_async = value; }
        }

        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public int PageSize
        {
            get { return m_pageSize; }
            set { m_pageSize = value; }
        }

        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public int Timeout
        {
            get { return m_timeout; }
            set { m_timeout = value; }
        }

        /// <summary>
        /// Contaner excludes settings
        /// </summary>
        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve, TranslateName = "OmitObject")]
        public ADContainterOmits Omits
        {
            get { return m_omits; }
            set { m_omits = value; }
        }
    }

    internal class ADContainterOmitItem
    {
        private string m_name;
        private string m_type;

        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Not marked for translation, so this is computed from Type each time and never stored.
        /// </summary>
        public bool IsContainer
        {
            // Matching ignores case with the invariant culture, so "Container" or "CONTAINER" both
            // give true. A null or unknown Type gives false here and in IsComputer, so that entry
            // is dropped by both Get methods.
            get { return string.Equals(Type, @"container", System.StringComparison.InvariantCultureIgnoreCase); }
        }

        public bool IsComputer
        {
            get { return string.Equals(Type, @"computer", System.StringComparison.InvariantCultureIgnoreCase); }
        }
    }

    internal class ADContainterOmits
    {
        private bool m_useExclude = true;
        private List<ADContainterOmitItem> m_excludeList = new List<ADContainterOmitItem>();

        public ADContainterOmits()
        { }

        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public bool UseExclude
        {
            get { return m_useExclude; }
            set { m_useExclude = value; }
        }
      
        [TranslateMember(CollectionsStMode = TranslateMember.CollectionsStoreMode.GuidId)]
        public List<ADContainterOmitItem> ExcludeList
        {
            get { return m_excludeList; }
            set { m_excludeList = value; }
        }

        public List<string> GetExcludedContainers()
        {
            // Builds a new list on every call, in ExcludeList order, keeping duplicates and null
            // names. For example, entries (A, container), (B, computer) and (C, Container) give
            // [A, C].
            return ExcludeList.Where(a => a.IsContainer).Select(a => a.Name).ToList();
        }

        public List<string> GetExcludedComputers()
        {
            // Same filter as GetExcludedContainers but for computer entries, so (B, computer)
            // alone gives [B].
            return ExcludeList.Where(a => a.IsComputer).Select(a => a.Name).ToList();
        }
    }
}
