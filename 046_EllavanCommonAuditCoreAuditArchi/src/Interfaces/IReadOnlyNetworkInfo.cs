/*
 * A workstation and MAC address pair; a record exposes a sequence of these.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyNetworkInfo
    {
        string Workstation { get; }
        string MacAddress { get; }
    }
}
