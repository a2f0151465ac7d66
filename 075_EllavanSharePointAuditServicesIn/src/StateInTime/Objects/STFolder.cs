/*
 * Site content object for a folder list item with no members of its own. It reports ListItemFolder
 * and passes itself to a visitor typed as STFolder, returning default(TResult) when none is given.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public class STFolder : SiteContentObject
    {
        public override TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor)
        {
            return visitor == null ? default(TResult) : visitor.Visit(context, this);
        }
        
        public override Common.SharePointObjectType GetObjectType()
        {
            return Common.SharePointObjectType.ListItemFolder;
        }
    }
}
