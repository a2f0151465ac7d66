namespace Ellavan.IUT.Library
{
	/// <summary>
	/// One managed object as the configuration server holds it: identifier, display name, type,
	/// domain and account.
	/// </summary>
	public class ManagedObjectSettings
	{
		public string NameGuid { get; set; }

		public string NameUi { get; set; }

		public MoType MoType { get; set; }

		public string Domain { get; set; }

		public AccountInfo AccountInfo { get; set; }
	}
}
