using System.Management;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Collects the anti-virus products the server's security center registers.
    /// </summary>
    internal class AntiVirusInfoProvider : WMIDataProvider
    {
        public const string ProviderClassName = "AntiVirusProduct";
        public const string ProviderNamespace = @"root\SecurityCenter2";

        public AntiVirusInfoProvider(string serverName, WMISnapShot.SnapshotOptions options, System.Net.NetworkCredential credential,
            Omits.OmitCollectList omits, ErrorHandler handler, Ellavan.WSA.Common.ICancellationToken cancellationToken)
            : base(serverName, credential, handler, ProviderClassName, omits, cancellationToken)
        {
        }

        public override void Init()
        {
            base.Init();
            // The class lives in the security center namespace, not in the base's default one.
            _defaultScope.Path.NamespacePath = ProviderNamespace;
            foreach (var item in _searches)
                item.Dispose();
            _searches.Clear();
            _searches.AddLast(new ManagementObjectSearcher(_defaultScope, new SelectQuery(ProviderClassName)));
        }

        public override string ToString()
        {
            return "Search by " + ProviderClassName;
        }
    }
}
