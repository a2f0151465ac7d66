/*
 * Groups the audit and common settings and creates defaults for both, so neither property starts
 * out null.
 */
namespace Ellavan.Vma.Common.Configurations
{
    public class CollectorConfiguration
    {
        public CollectorConfiguration()
        {
            AuditConfiguration = new AuditConfiguration();
            CommonConfiguration = new CommonConfiguration();
        }
        public AuditConfiguration AuditConfiguration { get; set; }
        public CommonConfiguration CommonConfiguration { get; set; }
    }
}
