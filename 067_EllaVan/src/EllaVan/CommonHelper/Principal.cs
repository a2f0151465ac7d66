using System.Security.Principal;

namespace EllaVan.CommonHelper
{
    public static class Principal
    {
        /// <summary>
        /// The account's name in the NT4 form (DOMAIN\User), through its SID, whatever form it is
        /// given in (DOMAIN\User or user@domain).
        /// </summary>
        public static string Nt4PrincipalName(string principalName)
        {
            var sid = (SecurityIdentifier)new NTAccount(principalName).Translate(typeof(SecurityIdentifier));
            return sid.Translate(typeof(NTAccount)).Value;
        }
    }
}
