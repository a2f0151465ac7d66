/*
 * Shared string constants for serialization: the current and legacy XML namespaces and element
 * names for principal kinds. The legacy namespace is the one IStateInTimeService's fault contracts
 * use.
 */
namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    static class SerializeProperties
    {
        public const string RootNamespace = "http://ellavan.com/SharePoint/schemas";
        public const string LegacyRootNamespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces";

        public const string Principal = "Principal";
        public const string Group = "Group";
        public const string Role = "Role";
        public const string User = "User";
    }
}
