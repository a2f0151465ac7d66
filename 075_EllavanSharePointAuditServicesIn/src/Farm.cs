/*
 * Data contract for a farm, adding nothing beyond the inherited ServerObject members.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class Farm : ServerObject
    {
    }
}
