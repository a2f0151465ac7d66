/*
 * One omit rule, holding the fields that OmitsReader.ParseOmitElement fills by position from a
 * comma-separated line, including the database split out of the server field.
 */
namespace Ellavan.SQLA.Collector.Omits
{
	public class OmitElement
	{
		#region Public Fields
		public string MoName { get; set; }
		public string Server { get; set; }
		public string Event { get; set; }
		public string Account { get; set; }
		public string Workstation { get; set; }
		public string ApplicationName { get; set; }
		public string DatabaseName { get; set; }
		#endregion

		public override string ToString()
		{
			// Null fields concatenate as empty text, so this never throws on unset values.
			return "MoName = " + MoName + ", Server = " + Server + ", Event = " + Event + ", Account = " + Account
				   + ", Workstation = " + Workstation + ", ApplicationName = " + ApplicationName + ", DatabaseName = " + DatabaseName;
		}
	}
}
