/*
 * Notifier for the first collection. It only stores its inputs, and every Send builds a new
 * InitialEmailSenderArgsProvider from them. The provider's constructor does the null checks, so a
 * null hostInfo or licenseManager throws when Send runs, not when this notifier is created.
 */
using System.Threading;
using Ellavan.Vma.Common.Email.Sender;
using Ellavan.Vma.Common.EmailArgsProvider;

namespace Ellavan.Vma.Common.EmailNotifier
{
    public class InitialEmailNotifier : CommonEmailNotifier
    {
        private readonly HostInfo _hostInfo;
        private readonly CollectResult _collectResult;
        private readonly ILicenseManager _licenseManager;

        public InitialEmailNotifier(HostInfo hostInfo, ILicenseManager licenseManager, CollectResult collectResult, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            _hostInfo = hostInfo;
            _collectResult = collectResult;
            _licenseManager = licenseManager;
        }

        internal override IEmailSenderArgsProvider GetArgsProvider()
        {
            return new InitialEmailSenderArgsProvider(_hostInfo, _licenseManager, _collectResult);
        }
    }
}
