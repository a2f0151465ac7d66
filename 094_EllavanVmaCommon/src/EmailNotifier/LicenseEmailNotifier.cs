/*
 * Two notifiers built on CommonEmailNotifier, each capturing at construction the context it needs
 * and handing it, through its GetArgsProvider override, to an args provider that builds the e-mail
 * content. LicenseEmailNotifier passes host info, the license manager and the collection result to
 * LicenseEmailSenderArgsProvider. SummaryEmailNotifier also passes a sequence of nodes, and gives
 * all four to SummaryEmailSenderArgsProvider. The cancellation token goes only to the base class.
 */
using System.Threading;
using Ellavan.Vma.Common.EmailArgsProvider;
using Ellavan.Vma.Common.Email.Sender;

namespace Ellavan.Vma.Common.EmailNotifier
{
    public class LicenseEmailNotifier : CommonEmailNotifier
    {
        #region Fields (3) 

        private readonly HostInfo m_hostInfo;
        private readonly ILicenseManager m_licenseManager;
        private readonly CollectResult m_collectResult;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// The arguments are stored as given, with no null checks, and are read only when
        /// GetArgsProvider runs.
        /// </summary>
        public LicenseEmailNotifier(HostInfo hostInfo, ILicenseManager licenseManager, CollectResult collectResult, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            this.m_hostInfo = hostInfo;
            this.m_collectResult = collectResult;
            this.m_licenseManager = licenseManager;
        } 

        #endregion Constructors 

        #region Methods (1) 

        // Protected Methods (1) 

        internal override IEmailSenderArgsProvider GetArgsProvider()
        {
            // A new provider is built on each call, over the same stored references.
            return new LicenseEmailSenderArgsProvider(this.m_hostInfo, this.m_licenseManager, this.m_collectResult);
        } 

        #endregion Methods 
    }

    public class SummaryEmailNotifier : CommonEmailNotifier
    {
        #region Fields (4) 

        private readonly HostInfo m_hostInfo;
        private readonly ILicenseManager m_licenseManager;
        /// <summary>
        /// The sequence is not copied here, so a deferred query is evaluated wherever the provider
        /// enumerates it.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<Ellavan.AuditCore.IACNode> m_nodes;
        private readonly CollectResult m_collectResult;

        #endregion Fields 

        #region Constructors (1) 

        public SummaryEmailNotifier(HostInfo hostInfo, ILicenseManager licenseManager, System.Collections.Generic.IEnumerable<Ellavan.AuditCore.IACNode> nodes, CollectResult collectResult, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            m_nodes = nodes;
            this.m_hostInfo = hostInfo;
            this.m_collectResult = collectResult;
            this.m_licenseManager = licenseManager;
        } 

        #endregion Constructors 

        #region Methods (1) 

        // Protected Methods (1) 

        internal override IEmailSenderArgsProvider GetArgsProvider()
        {
            return new SummaryEmailSenderArgsProvider(this.m_hostInfo, this.m_licenseManager, this.m_nodes, this.m_collectResult);
        } 

        #endregion Methods 
    }
}
