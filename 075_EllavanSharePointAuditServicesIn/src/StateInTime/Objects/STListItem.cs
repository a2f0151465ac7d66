/*
 * Site content object for a plain list item that adds an optional SharedByLink flag. It reports
 * ListItem as its object type and passes itself to a visitor typed as STListItem, or returns
 * default(TResult) when there is no visitor.
 */
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public class STListItem: SiteContentObject
    {
        [DataMember]
        public bool SharedByLink { get; set; }

        public override TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor)
        {
            return visitor == null ? default(TResult) : visitor.Visit(context, this);
        }

        public override SharePointObjectType GetObjectType()
        {
            return SharePointObjectType.ListItem;
        }
    }
}
