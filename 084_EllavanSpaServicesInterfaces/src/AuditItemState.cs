namespace Ellavan.Spa.Services.Interfaces
{
	public enum AuditItemState
	{
		NotUsed,
		Applied,
		Updated,
		Removed,

		NotUpdated,
		NotRemoved
	}
}
