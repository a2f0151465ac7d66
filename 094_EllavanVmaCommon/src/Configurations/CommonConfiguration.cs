/*
 * Holds the provider-enabled flag and an AuditTargetsHolder created once per instance and exposed
 * read-only, so Build sets targets on it rather than replacing it.
 */
namespace Ellavan.Vma.Common.Configurations
{
    public class CommonConfiguration
    {
        private readonly AuditTargetsHolder _auditTargets = new AuditTargetsHolder();
        private bool _providerEnabled;

        public CommonConfiguration()
        {
        }

        public AuditTargetsHolder AuditTargets => this._auditTargets;

        public bool ProviderEnabled
        {
            get { return _providerEnabled; }
            set { _providerEnabled = value; }
        }
    }
}
