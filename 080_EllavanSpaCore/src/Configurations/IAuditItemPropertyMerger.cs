/*
 * Merges properties from a source audit item into a destination and returns a flag; the site
 * overload also takes a Central Administration flag.
 */
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
	public interface IAuditItemPropertyMerger
	{
		bool Merge(AuditItem source, AuditItem dest);
		bool Merge(WebAppAuditItem source, WebAppAuditItem dest);
		bool Merge(SiteAuditItem source, SiteAuditItem dest, bool isCentralAdministration);

	}
}
