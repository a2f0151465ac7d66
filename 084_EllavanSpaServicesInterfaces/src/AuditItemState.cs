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
		Warning,
		// The states 005's configuration service moves a farm item through.
		Active,
		Monitored,
		Inactive,
		Error,
		Removing,
		RemovingError,
		New,
		Pending,
		ViewSnapshotError
	}
}
