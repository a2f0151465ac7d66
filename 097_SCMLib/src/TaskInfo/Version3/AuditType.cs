using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.TaskInfo.Version3
{
    /// <summary>
    /// The set of areas a plan audits (stored as the list of its flags); it combines like the flags
    /// themselves, and converts to their bits.
    /// </summary>
    [Serializable]
    public class AuditType : ICloneable
    {
        private List<ReportFlags> flags = new List<ReportFlags>();

        public List<ReportFlags> Flags
        {
            get { return flags; }
            set { flags = value ?? new List<ReportFlags>(); }
        }

        /// <summary>
        /// No area.
        /// </summary>
        public static AuditType None
        {
            get { return new AuditType(); }
        }

        /// <summary>
        /// Every area there is.
        /// </summary>
        public static AuditType AllSettings
        {
            get
            {
                var all = new AuditType();
                foreach (ReportFlags flag in Enum.GetValues(typeof(ReportFlags)))
                    if (flag != ReportFlags.None)
                        all.flags.Add(flag);
                return all;
            }
        }

        public bool this[ReportFlags flag]
        {
            get { return ((ulong)this & (ulong)flag) != 0; }
        }

        public object Clone()
        {
            return new AuditType { flags = new List<ReportFlags>(flags) };
        }

        private static AuditType FromBits(ulong bits)
        {
            var result = new AuditType();
            foreach (ReportFlags flag in Enum.GetValues(typeof(ReportFlags)))
                if (flag != ReportFlags.None && (bits & (ulong)flag) != 0)
                    result.flags.Add(flag);
            return result;
        }

        public static implicit operator AuditType(ReportFlags flags)
        {
            return FromBits((ulong)flags);
        }

        /// <summary>
        /// True when the set names any area.
        /// </summary>
        public static explicit operator bool(AuditType audit)
        {
            return (ulong)audit != 0;
        }

        public static implicit operator ulong(AuditType audit)
        {
            return audit == null ? 0UL : audit.flags.Aggregate(0UL, (bits, f) => bits | (ulong)f);
        }

        /// <summary>
        /// Every area that is not set.
        /// </summary>
        public static AuditType operator ~(AuditType a)
        {
            return FromBits(~(ulong)a);
        }

        public static AuditType operator |(AuditType a, AuditType b)
        {
            return FromBits((ulong)a | (ulong)b);
        }

        public static AuditType operator &(AuditType a, AuditType b)
        {
            return FromBits((ulong)a & (ulong)b);
        }
    }
}
