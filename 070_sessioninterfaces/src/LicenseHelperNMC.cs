/*
 * A process-wide table mapping session providers to license types. SetLicInfoThisProvider fills
 * it, and the first value stored for a provider is kept. IsThisProviderLicensed matches by product
 * code rather than by provider, so any stored provider with the same product code answers the
 * query. The boolean wrappers reduce the result to Enterprise, or to Commercial or Free.
 */
using Ellavan.Common;
using System;
using System.Collections;
using System.Linq;


namespace sessioninterfaces
{
    public class LicenseHelperNMC 
    {
        /// <summary>
        /// This is null until the first SetLicInfoThisProvider call. Keys are eSessionProvider
        /// values and values are LicenseType values.
        /// </summary>
        public static Hashtable htLicInfoAllProducts;

        public static bool IsThisProviderLicensed(eSessionProvider prov)
        {
            bool skip = false;

            // Only Enterprise counts here; Commercial and Free return false.
            if (IsThisProviderLicensed(prov, ref skip) == LicenseType.Enterprise)
            {
                return true;
            }
            else
                return false;
        }

        public static bool IsThisProviderSimpleCommercial(eSessionProvider prov)
        {
            bool skip = false;
            var licType = IsThisProviderLicensed(prov, ref skip);
            if (licType == LicenseType.Commercial || licType == LicenseType.Free)
                return true;
            else
                return false;
        }


        public static LicenseType IsThisProviderLicensed(eSessionProvider prov, ref bool one_time_used)
        {
            if (htLicInfoAllProducts == null)
            {
                one_time_used = false;
                return LicenseType.UnLicensed;
            }

            // ECR, ADCR and GPCR all resolve to ADCR's product code, so the three share one
            // license entry.
            if (prov == eSessionProvider.espECR || prov == eSessionProvider.espADCR || prov == eSessionProvider.espGPCR)
                prov = eSessionProvider.espADCR;  //it will now check for AD's license only

            var prodCode = Shared_Methods.GetProviderProductCode(prov);

            // Hashtable enumeration order is unspecified, so if several stored providers share the
            // product code, whichever comes first supplies the answer.
            foreach(DictionaryEntry de in htLicInfoAllProducts)
            {
                eSessionProvider provKey = (eSessionProvider) de.Key;

                if(Shared_Methods.GetProviderProductCode(provKey) == prodCode)
                {
                    one_time_used = true;
                    return ((LicenseType)de.Value);
                }
            }

            // Reached when the table is non-empty but has no matching product code.
            one_time_used = false;

            return (LicenseType)0;
        }
        public static void SetLicInfoThisProvider(eSessionProvider enum_prov, LicenseType setting_val)
        {
            if (htLicInfoAllProducts == null)
            {
                htLicInfoAllProducts = new Hashtable();
            }

            // A second call for the same provider is ignored, so the first stored value stays.
            if (!htLicInfoAllProducts.Contains(enum_prov)) //no need to check value, it cannot be changed
                htLicInfoAllProducts.Add(enum_prov, setting_val);
            return;
        }
    }
}
