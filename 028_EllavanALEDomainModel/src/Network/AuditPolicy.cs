/*
 * Mutable holder for the logon audit setting, exposed through IAuditPolicy.
 */
namespace Ellavan.ALE.DomainModel.Network
{
	public class AuditPolicy : IAuditPolicy
	{
		public AuditEventOption Logon { get; set; }
	}
}
