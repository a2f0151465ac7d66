/*
 * Gives the two custom events the same integer values as AuditOperation.ItemDeclare and
 * ItemUndeclare, 17 and 18, so a value converts between the enums by an int cast.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum CustomEventName
    {
        [EnumMember]
        Declare = (int)AuditOperation.ItemDeclare,
        [EnumMember]
        Undeclare = (int)AuditOperation.ItemUndeclare
    }
}
