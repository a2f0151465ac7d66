namespace Ellavan.SharePoint.Audit
{
	/// <summary>
	/// Name is null and Permissions zero when no role definition with the id was found.
	/// </summary>
	internal class SPRole
	{
		/// <summary>
		/// Uniqueu role identifier
		/// </summary>
		public int Id { get; set; }

		public string Name { get; set; }

		public ulong Permissions { get; set; }
	}
}
