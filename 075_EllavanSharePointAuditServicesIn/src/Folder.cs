/*
 * Data contract for a folder, a ListItem with no members of its own.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class Folder : ListItem
    {
    }
}
