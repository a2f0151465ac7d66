namespace Ellavan.Spa.Services.Interfaces
{
	public enum AuditItemState
	{
		NotUsed,
		Applied,
		Updated,
		Removed,

		NotUpdated,
		NotRemoved,
		// The states the Spa core gives a configured item.
		Unset,
		None,
		Enabled,
		Started,
		Warning
	}
}
