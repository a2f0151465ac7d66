/*
 * Visitor over audit items that adds farm and web application cases to the monitored visitor.
 */
namespace Ellavan.Spa.Services.Interfaces
{
	public interface IAuditItemVisitor : IMonitoredAuditItemVisitor
	{
		void Visit(FarmAuditItem auditItem);
		void Visit(WebAppAuditItem auditItem);
	}
}
