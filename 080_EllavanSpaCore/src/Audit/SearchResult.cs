/*
 * Carries a single boolean outcome in a settable Result property.
 */
namespace Ellavan.Spa.Core.Audit
{
    internal class SearchResult
    {
        public bool Result { get; set; }
    }
}
