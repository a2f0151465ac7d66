/*
 * Describes one policy extension entry: a CSE GUID plus a list of snap-in (MMC) GUIDs. Equality
 * and hashing use only the CSE id, so collection lookups match an entry regardless of its MMC
 * list.
 */
namespace LocalPolicyEditor
{
    using System;
    using System.Collections.Generic;

    internal class GpExtension
    {
        private Guid cseId;
        private readonly List<Guid> mmcIdList = new List<Guid>();

        public GpExtension(Guid cseId)
        {
            this.cseId = cseId;
        }

        public GpExtension(Guid id, ICollection<Guid> mmcIds) :
            this(id)
        {
            // Replaces the list from the field initializer with a copy of mmcIds.
            this.mmcIdList = new List<Guid>(mmcIds);
        }

        public static Guid AuditCse = new Guid(ResourceStringCache.LookupString(-1028958999));
        public static Guid AdvancedAuditPolicySnapin = new Guid(ResourceStringCache.LookupString(-1028959044));

        /// <summary>
        /// This relies on declaration order: AuditCse and AdvancedAuditPolicySnapin are initialized
        /// above, so they already hold their values when this instance is built.
        /// </summary>
        public static readonly GpExtension AdvancedAudit =
            new GpExtension(
                AuditCse,
                new[] { AdvancedAuditPolicySnapin });

        public Guid CseId
        {
            get { return cseId; }
        }

        public ICollection<Guid> MmcIdList
        {
            // The wrapper only blocks changes through this view. AddMmcId still changes the
            // underlying list.
            get { return mmcIdList.AsReadOnly(); }
        }

        public void AddMmcId(Guid id)
        {
            mmcIdList.Add(id);
        }

        public override bool Equals(object obj)
        {
            GpExtension tmp;

            if ((tmp = obj as GpExtension) == null)
            {
                return false;
            }

            return tmp.cseId == cseId;
        }

        public override int GetHashCode()
        {
            return cseId.GetHashCode();
        }
    }
}
