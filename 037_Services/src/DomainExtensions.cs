using System.Linq;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Network;

internal static class DomainExtensions
{
    /// <summary>
    /// The domain controller that holds the PDC role.
    /// </summary>
    public static Computer GetPDC(this IDomain domain)
    {
        return domain.GetDomainControllers().First(r => (r.Role & ComputerRole.PDC) == ComputerRole.PDC);
    }
}
