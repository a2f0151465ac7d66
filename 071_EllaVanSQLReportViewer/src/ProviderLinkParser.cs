/*
 * Tells whether a product-and-type string contains the provider link GUID, found anywhere in it
 * and ignoring case.
 */
namespace EllaVan.SQLReportViewer
{
    using System;

    internal class ProviderLinkParser
    {
        public static bool IsProviderTypeLink(string productAndType)
        {
            return Parse(productAndType);
        }

        public static bool Parse(string productAndType)
        {
            // A null input throws here rather than returning false.
            return (productAndType.IndexOf(ProviderLinkConstants.ProviderTypeLinkGuid, StringComparison.CurrentCultureIgnoreCase) != -1);
        }
    }
}
