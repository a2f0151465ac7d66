/*
 * Internal factory interface whose one method creates an ImpersonationToken.
 */
using System.Security.Principal;

namespace SCMLib.Impersonation
{
    interface ITokenProvider
    {
        ImpersonationToken CreateToken();
    }
}
