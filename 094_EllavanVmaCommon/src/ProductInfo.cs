using System.Reflection;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Information about product.
    /// </summary>
    public class ProductInfo
    {
        /// <summary>
        /// Cached instance, assigned once by Get and returned unchanged on every later call.
        /// </summary>
        private static ProductInfo mvarInstance;

        /// <summary>
        /// Get information about product
        /// </summary>
        /// <returns>ProductInfo instance</returns>
        public static ProductInfo Get()
        {
            // The object is filled in a local first, so the field is only ever assigned a fully
            // populated instance.
            if (null == mvarInstance)
            {
                var productInfo = new ProductInfo();

                productInfo.ProductId = 2; //event producer 
                productInfo.DbVersion = 4; //event producer
                productInfo.ProductCode = "00000000-0000-0000-0000-000000000000";
                productInfo.ProductName = "Ellavan VMware Monitoring Add-on";
                productInfo.EventLogSource = "Ellavan VMware Monitoring Add-on";
                productInfo.EventLogName = "Ellavan VMware Monitoring Add-on";
                productInfo.RegistryRootName = "Ellavan VMware Monitoring Add-on";
                // A single-element array; every caller gets this same array object, so a change to
                // its contents is seen by all later callers.
                productInfo.GetProductShortCodes = new[] { "VAU" };
                productInfo.FullName = "Ellavan VMware Monitoring Add-on 10.6";
                // Taken from the assembly running this code, so Version follows that assembly's
                // build number and is independent of the "10.6" text in FullName.
                productInfo.Version = Assembly.GetExecutingAssembly().GetName().Version;

                mvarInstance = productInfo;
            }

            return mvarInstance;
        }        

        /// <summary>
        /// Product name without version.
        /// </summary>
        /// <value>The name of the product.</value>
        public string ProductName { get; private set; }

        /// <summary>
        /// Product name with version.
        /// </summary>
        /// <value>The full name of the product.</value>
        public string FullName { get; private set; }

        /// <summary>
        /// Unique code of product.
        /// </summary>
        /// <value>The product code.</value>
        public string ProductCode { get; private set; }

        /// <summary>
        /// Product short code
        /// </summary>
        /// <value>The product short code.</value>
        public string[] GetProductShortCodes { get; private set; }

        /// <summary>
        /// Product version (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version).
        /// </summary>
        public System.Version Version { get; private set; }

        /// <summary>
        /// Product Id in Security database AaaProduct table
        /// </summary>
        public int ProductId { get; private set; }

        /// <summary>
        /// Security database  version (security version | plugin version).
        /// </summary>
        public int DbVersion { get; private set; }

        /// <summary>
        /// Gets the name of the Event Log source.
        /// </summary>
        /// <value>The name of the Event Log source.</value>
        public string EventLogSource { get; private set; }

        /// <summary>
        /// Gets the name of the Event Log for write messages.
        /// </summary>
        /// <value>The name of the Event Log .</value>
        public string EventLogName { get; private set; }

        /// <summary>
        /// Name of the product's registry root key.
        /// </summary>
        /// <value>The name of the registry root.</value>
        public string RegistryRootName { get; private set; }
    }
}
