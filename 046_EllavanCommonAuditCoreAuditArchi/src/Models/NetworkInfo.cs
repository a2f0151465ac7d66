/*
 * Pairs a workstation with a MAC address, both kept as plain strings.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class NetworkInfo : IReadOnlyNetworkInfo
    {
        public string Workstation { get; set; }

        public string MacAddress { get; set; }
    }
}
