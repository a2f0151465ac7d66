namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Reads the collector's licence and records the licences in use. Written from its callers.
    /// </summary>
    public interface ILicenseManager
    {
        ILicense GetLicense();

        void UpdateLicenseUsage(string scopeItemID, int usages);
    }
}
