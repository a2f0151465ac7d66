/*
 * Checks whether the active product reported by a LicenseHelper is in one of four fixed sets of
 * product names, one set per check method. Each method compares the helper's active product with a
 * list of strings that ResourceLoader resolves from numeric ids. It tries each id with the
 * helper's EnterprisePostfix appended, then each bare id. A match in either pass returns true,
 * otherwise false. The helper passed to the constructor is the only state, and the methods can be
 * called in any order. Several ids appear in more than one list, so one product can pass several
 * checks.
 */
using PrivaLio;

#pragma warning disable

namespace sessioninterfaces.License
{
    /// <summary>
    /// The checks answer from the helper's current product and cache nothing, so the same call can
    /// give a different answer if the helper's active product changes.
    /// </summary>
    public class ADCR_License
    {
        /// <summary>
        /// The helper that every check reads through GetActiveProduct and EnterprisePostfix.
        /// </summary>
        private LicenseHelper __m_lh;

        /// <summary>
        /// The helper is stored as given, with no null check, so a null helper fails only when a
        /// check method dereferences it.
        /// </summary>
        public ADCR_License(LicenseHelper _m_lh)
        {
            this.__m_lh = _m_lh;
        }

        /// <summary>
        /// Tests the active product against the ADCR id list, which has eight ids: 520481170,
        /// 520481255, 520481260, 520481264, 520481218, 520481237, 520481240 and 520481066.
        /// </summary>
        public bool IsADCREnabled()
        {
            // This pass covers postfixed names. For example, if the active product equals the
            // string for 520481170 followed by the postfix, the first comparison returns 0 and the
            // method returns true. string.Compare(string, string) is culture-sensitive and
            // case-sensitive, so names that differ only in case do not match. If EnterprisePostfix
            // returns null or empty, concatenation adds nothing and this pass tests the same
            // strings as the next one.
            if (string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481170) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481255) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481260) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481264) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481218) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481237) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481240) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481066) + __m_lh.EnterprisePostfix()) == 0)
            {
                return true;
            }
            // This pass covers the bare names, so a product without the postfix still passes. If
            // GetActiveProduct returns null, string.Compare treats null as less than any non-null
            // string, so no comparison returns 0 unless a resolved string is also null.
            if (string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481170)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481255)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481260)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481264)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481218)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481237)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481240)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481066)) == 0)
            {
                return true;
            }
            // Reached only when none of the sixteen comparisons returned 0.
            return false;
        }

        /// <summary>
        /// Uses the same two passes as IsADCREnabled with a different list. It shares 520481218,
        /// 520481237, 520481240 and 520481066 with the ADCR list and adds 520481082, 520481039,
        /// 520481044 and 520481048.
        /// </summary>
        public bool IsGPCREnabled()
        {
            if (string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481082) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481039) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481044) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481048) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481218) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481237) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481240) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481066) + __m_lh.EnterprisePostfix()) == 0)
            {
                return true;
            }
            if (string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481082)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481039)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481044)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481048)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481218)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481237)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481240)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481066)) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same two passes with a list that mixes ids from the other checks. It shares
        /// 520481044 and 520481048 with the GPCR list and 520481260 and 520481264 with the ADCR
        /// list. It also adds 520481130 and 520481136, and includes 520481240 and 520481066.
        /// </summary>
        public bool IsECREnabled()
        {
            if (string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481130) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481136) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481044) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481048) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481260) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481264) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481240) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481066) + __m_lh.EnterprisePostfix()) == 0)
            {
                return true;
            }
            if (string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481130)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481136)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481044)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481048)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481260)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481264)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481240)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481066)) == 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Uses the longest list, nine ids, so each pass makes up to nine comparisons. Unlike the
        /// other three checks, it does not include 520481240. Id 520481066 appears in all four
        /// lists, so that product, with or without the postfix, makes every check return true.
        /// </summary>
        public bool IsRWEnabled()
        {
            // The || operators short-circuit, so comparisons stop at the first match. The order of
            // the ids changes only how many comparisons run, not the result.
            if (string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481092) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481170) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481136) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481039) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481048) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481255) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481264) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481237) + __m_lh.EnterprisePostfix()) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481066) + __m_lh.EnterprisePostfix()) == 0)
            {
                return true;
            }
            // Unlike the other checks, the bare-name pass here also tests 520481092, so a product
            // equal to that string with no postfix passes only this check and no other.
            if (string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481092)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481170)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481136)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481039)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481048)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481255)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481264)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481237)) == 0 || string.Compare(__m_lh.GetActiveProduct(), ResourceLoader.ResolveString(520481066)) == 0)
            {
                return true;
            }
            return false;
        }
    }
}
