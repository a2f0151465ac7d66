/*
 * Site content object for a file list item with no members of its own. Accept passes itself to the
 * visitor typed as STFile, and a null visitor yields default(TResult).
 */
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public class STFile : SiteContentObject
    {

        public override TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor)
        {
            return visitor == null ? default(TResult) : visitor.Visit(context, this);
        }

        public override SharePointObjectType GetObjectType()
        {
            return SharePointObjectType.ListItemFile;
        }
    }
}
