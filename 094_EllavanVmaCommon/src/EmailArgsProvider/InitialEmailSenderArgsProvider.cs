/*
 * Provider for the first collection's email. It matches the common provider except that the
 * summary data is marked as the first collection, by setting IsFirstCollection after the base has
 * filled in the rest.
 */
using Ellavan.Vma.Common.Email.Sender;


namespace Ellavan.Vma.Common.EmailArgsProvider
{
    internal class InitialEmailSenderArgsProvider : CommonEmailSenderArgsProvider
    {
        public InitialEmailSenderArgsProvider(HostInfo hostInfo, ILicenseManager licenseManager, CollectResult collectResult)
            : base(hostInfo, licenseManager, collectResult)
        {
        }

        protected override SummaryDataArgs GetSummaryData()
        {
            SummaryDataArgs args = base.GetSummaryData();
            args.IsFirstCollection = true;
            return args;
        }
    }
}
