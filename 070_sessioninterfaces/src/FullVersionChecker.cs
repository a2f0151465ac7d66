/*
 * Caches, for each session provider, whether AD_Utils reports that provider's product code as a
 * full version, in a static table shared process-wide. InitFreeFull adds or overwrites entries,
 * and the query methods read them. GetFreeOrExpiredProviderNames turns the providers marked false
 * into one joined string of product codes. The table starts null and that method enumerates it
 * without a check, so InitFreeFull must run first.
 */
using System;
using System.Security.Principal;

using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

using System.Xml.Serialization;

using System.Management;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;

using PrivaLio;

namespace sessioninterfaces
{
    public class FullVersionChecker
    {
        /// <summary>
        /// Fixed list holding espIUT and espPen.
        /// </summary>
        public static List<eSessionProvider> list_exclude_ADRepNode = new List<eSessionProvider>(new eSessionProvider[] { eSessionProvider.espIUT, eSessionProvider.espPen });


        public static Hashtable FreeFullVersionsTable = null;

        public static string GetFreeOrExpiredProviderNames()
        {
            string res;
            Hashtable ht = new Hashtable();
            res = "";
            // Providers whose cached value is false have their product codes stored as keys of a
            // second table, so providers sharing a code appear once.
            foreach (eSessionProvider key in FreeFullVersionsTable.Keys)
            {
                if (!(bool)FreeFullVersionsTable[key])
                {
                    String k = Shared_Methods.GetProviderProductCode(key);
                    ht[k] =  k;
                    
                }
            }
            // Hashtable order is not defined, so the order of codes in the result can vary.
            foreach(string k in ht.Keys)
            {
                if (!String.IsNullOrEmpty(res))
                {
                    // Exactly two codes use one resolved separator, and any other count uses the
                    // other.
                    if (ht.Count == 2)
                        res += ResourceLoader.ResolveString(520481023);
                    else
                        res += ResourceLoader.ResolveString(520471923);
                }
                res += ht[k].ToString();
            }
            return res;
        }
        public static void InitFreeFull(eSessionProvider provider)
        {
            if (FreeFullVersionsTable == null)
            {
                FreeFullVersionsTable = new Hashtable();
            }
            FreeFullVersionsTable[provider] = AD_Utils.IsFullVersion(Shared_Methods.GetProviderProductCode(provider));
        }

        /// <summary>
        /// Returns true when the table is missing or no entry is true; the first true entry returns
        /// false.
        /// </summary>
        public static bool IsAllProvidersFree()
        {
            if (FreeFullVersionsTable == null)
            {
                return true;
            }
            foreach (eSessionProvider provider in FreeFullVersionsTable.Keys)
            {
                if (!(bool)FreeFullVersionsTable[provider])
                {
                    continue;
                }
                return false;
            }
            return true;

        }
        /// <summary>
        /// A provider never passed to InitFreeFull reads as null, and unboxing that to bool throws
        /// NullReferenceException.
        /// </summary>
        public static bool IsProividerFullVersion(eSessionProvider provider)
        {
            if (FreeFullVersionsTable == null)
            {
                return false;
            }
            return (bool)FreeFullVersionsTable[provider];
        }

        /// <summary>
        /// Queries AD_Utils on every call, without reading or updating the cached table.
        /// </summary>
        public static bool MBProividerFullVersion(eSessionProvider provider)
        {
            return AD_Utils.IsFullVersion(Shared_Methods.GetProviderProductCode(provider));
        }

    }
}
