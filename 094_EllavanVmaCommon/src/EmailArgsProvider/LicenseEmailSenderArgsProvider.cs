/*
 * Provider for license emails. It keeps every common value and only switches the collector data's
 * XSLT pack mode from Digest to License, after the base call has already created the working
 * directory.
 */
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Email.Sender;

namespace Ellavan.Vma.Common.EmailArgsProvider
{
    internal class LicenseEmailSenderArgsProvider : CommonEmailSenderArgsProvider
    {
        public LicenseEmailSenderArgsProvider(HostInfo hostInfo, ILicenseManager licenseManager, CollectResult collectResult)
            : base(hostInfo, licenseManager, collectResult)
        {
        }

        protected override CollectorDataArgs GetCollectorData()
        {
            CollectorDataArgs args = base.GetCollectorData();
            args.XSLTPackMode = XsltPack.License.ToString();
            return args;
        }
    }
}
