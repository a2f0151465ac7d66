/*
 * Holds helpers for SharePoint login names and a constant role id used to mean that no role was
 * found.
 */
using System.Linq;

namespace Ellavan.Spa.Common.Helpers
{
    public static class SharePointUtils
    {
        public static string RemoveProviderPartFromLoginName(this string loginName)
        {
            if (string.IsNullOrEmpty(loginName))
            {
                return string.Empty;
            }

            // Keeps the text after the last pipe, so a|b|c becomes c. A name without a pipe is
            // returned unchanged, and null or empty input gives an empty string.
            if (loginName.Contains('|'))
            {
                return loginName.Substring(loginName.LastIndexOf('|') + 1);
            }

            return loginName;
        }

        public static long NotFoundRoleId
        {
            get
            {
                return -1;
            }
        }
    }
}
