/*
 * Holds one installed product's display name, registry subkey name and raw version string, and
 * parses the version only when it is read.
 */
namespace UAVR.Common.InstalledProductsSearcher
{
    public class ProductInfo
    {
        public readonly string DisplayName;
        public readonly string ProductCode;
        public readonly string version;

        public ProductInfo(string displayName, string productCode, string version)
        {
           DisplayName = displayName;
           ProductCode = productCode;
           this.version = version;
        }

        public System.Version Version
        {
            get
            {
                // A version with three or fewer dot-separated parts gets a StringTable string
                // appended before parsing; a null version throws, and so does one that
                // System.Version cannot parse.
                var fullVersion = version.Split('.').Length > 3 ? version : version + StringTable.GetString(950897876);
                return new System.Version(fullVersion);
            }
        }
    }
}
