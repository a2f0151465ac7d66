/*
 * Holds the CSV field separator, which defaults to a semicolon.
 */
namespace Ellavan.Spa.Common.Data.Csv
{
	public class CsvParameters
	{
		private string _separator;

		public CsvParameters()
		{
		    Separator = ";";
		}

		public string Separator
		{
			get { return _separator; }
			set { _separator = value; }
		}
	}
}
