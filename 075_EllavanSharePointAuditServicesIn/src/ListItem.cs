/*
 * Data contract for a list item, adding nothing to ServerObject.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class ListItem : ServerObject
    {
    }
}
