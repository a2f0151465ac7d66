/*
 * Pairs a string array with a boolean flag and exposes both unchanged through read-only
 * properties.
 */
namespace Ellavan.Vma.Common
{
    public class SdkTypeFilter
    {
        private readonly string[] types;
        private readonly bool isAllowedTypes;

        public SdkTypeFilter(string[] types, bool isAllowedTypes)
        {
            // The array is stored by reference, not copied, and null is accepted, so later edits
            // by the caller show through Types.
            this.types = types;
            this.isAllowedTypes = isAllowedTypes;
        }

        public string[] Types
        {
            get { return types; }
        }

        public bool IsAllowedTypes
        {
            get { return isAllowedTypes; }
        }
    }
}
