/*
 * Holds a set of OmitRule values to exclude from audit events. It keeps that set non-null both
 * after construction and during data-contract deserialization, which skips constructors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.Audit
{
    [DataContract]
    public class AuditEventExcludeFilter
    {
        public AuditEventExcludeFilter()
        {
            this.ResetExcludeOmits();
        }

        [DataMember]
        public HashSet<OmitRule> ExcludedOmits { get; private set; }

        private void ResetExcludeOmits()
        {
            this.ExcludedOmits = new HashSet<OmitRule>();
        }

        /// <summary>
        /// Returns true only when the set holds at least one rule, so an empty set gives false.
        /// </summary>
        public bool ShouldSerializeExcludeOmits()
        {
            return this.ExcludedOmits.Count > 0;
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so without this callback
        /// ExcludedOmits would stay null when the payload lacks it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            if (this.ExcludedOmits == null)
                this.ResetExcludeOmits();
        }
    }
}
