/*
 * Holds license values written as attributes of the license info node inside summary data.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    internal class LicenseArgs
    {
        public long DaysLeft { get; set; }

        public bool IsOutOfComliance { get; set; }

        public string LicenseType { get; set; }
    }
}
