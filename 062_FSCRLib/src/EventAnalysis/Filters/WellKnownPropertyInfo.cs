/*
 * Tells which detail properties may carry several values, by checking whether the property name is
 * in a fixed static list that the static constructor fills once.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Properties;

namespace FSCRLib.EventAnalysis.Filters
{
    internal class WellKnownPropertyInfo : IPropertyInfo
    {
        private static List<string> m_multiProps = new List<string>();

        static WellKnownPropertyInfo()
        {
            m_multiProps.Add(FsDetail.FsPropertyNames.DFSR_MEMBERSHIP__CONTENT_CHANGE_NAME);
            m_multiProps.Add(FsDetail.FsPropertyNames.REG_QUOTA_THRESHOLD_EXCEEDED_ADVISORY);
            m_multiProps.Add(FsDetail.FsPropertyNames.REG_QUOTA_EXCEEDED_COPY_DENIED);
            m_multiProps.Add(FsDetail.FsPropertyNames.REG_QUOTA_EXCEEDED_DATA_WRITE_DENIED);
            m_multiProps.Add(TechnicalResources.FileAuditProperty);
        }

        /// <summary>
        /// Callers get a read-only wrapper and cannot change the list through it.
        /// </summary>
        public static ICollection<string> ReportMultiValueProperties
        {
            get { return m_multiProps.AsReadOnly(); }
        }

        #region IPropertyInfo Members

        /// <summary>
        /// List membership uses the default string equality, so the name must match exactly,
        /// including case.
        /// </summary>
        public virtual bool IsMulti(FsDetail fdi)
        {
            return m_multiProps.Contains(fdi.PropName);
        }

        #endregion IPropertyInfo Members
    }
}
