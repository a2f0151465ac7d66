using System.Security.Principal;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Names the synchronizer compares omits against.
    /// </summary>
    internal static class ConstResources
    {
        /// <summary>
        /// The Everyone group (the world SID) under this machine's name for it; its English name
        /// where the SID cannot be translated.
        /// </summary>
        public static string GetEveryoneGroupLocalized()
        {
            try
            {
                return new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).Value;
            }
            catch (System.SystemException)
            {
                return "Everyone";
            }
        }
    }
}
