/*
 * Plain settings holder pairing an audit operation value with selection, display and group names.
 */
namespace Ellavan.Spa.Core.Audit
{
	public class AuditOperationSettings<T>
	{
		public T AuditOperation { get; set; }

		public bool IsSelected { get; set; }

		public string DisplayName { get; set; }

		public string GroupName { get; set; }
	}
}
