/*
 * Extends the SharePoint audit item visitor with a case for snapshot audit items.
 */
namespace Ellavan.Spa.Services.Interfaces
{
	public interface IMonitoredAuditItemVisitor : ISharePointAuditItemVisitor
	{
		void Visit(SnapshotAuditItem auditItem);
	}
}
