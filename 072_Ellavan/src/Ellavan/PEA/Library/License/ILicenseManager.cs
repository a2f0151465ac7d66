/*
 * Read-only license state: evaluation, freeware and unavailable flags, expiry, and the remaining
 * day count.
 */
using Microsoft.Win32;
using System.Security;
using System.Security.Principal;

namespace Ellavan.PEA.Library.License
{
    public interface ILicenseManager
    {
        bool IsEvaluation { get; }
        bool IsFreeware { get; }
        bool IsUnavailable { get; }

        bool Expired { get; }
       
        int DaysLeft { get; }

    }
}
