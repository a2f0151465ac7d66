/*
 * Visitor with one Visit overload for each SharePoint audit item level: site, web, list and list
 * item.
 */
namespace Ellavan.Spa.Services.Interfaces
{
	public interface ISharePointAuditItemVisitor
	{
		void Visit(SiteAuditItem auditItem);
		void Visit(WebAuditItem auditItem);
		void Visit(ListAuditItem auditItem);
		void Visit(ListItemAuditItem auditItem);
	}
}
