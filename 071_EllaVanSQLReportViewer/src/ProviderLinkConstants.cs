/*
 * Holds the GUID text that ProviderLinkParser searches for inside a product-and-type string.
 */
namespace EllaVan.SQLReportViewer
{
    internal static class ProviderLinkConstants
    {
        public static readonly string ProviderTypeLinkGuid = "{4701F8F1BC094E11B5C4350B320A77C5}";
    }
}
