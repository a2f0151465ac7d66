/*
 * Holds the fixed event name texts used when an item is declared as a record and when it is
 * undeclared.
 */
namespace Ellavan.SharePoint.Audit.AuditLog
{
    internal static class CustomEventNames
    {
        public const string DeclareEventName = "Item declared as a record";
        public const string UnDeclareEventName = "Item undeclared as a record";
    }
}
