/*
 * Site content object for a list. It adds the template type and the anonymous permission mask,
 * both required on deserialization. Role assignments come from SiteContentObject. Accept passes
 * the list typed as STList, and a null visitor yields default(TResult).
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public class STList : SiteContentObject
    {
        [DataMember(IsRequired = true)]
        public ListTemplateType TemplateType { get; set; }

        [DataMember(IsRequired = true)]
        public RolePermissions AnonymousMask { get; set; }

        public override TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor)
        {
            return visitor == null ? default(TResult) : visitor.Visit(context, this);
        }

        public override SharePointObjectType GetObjectType()
        {
            return SharePointObjectType.List;
        }
    }
}
