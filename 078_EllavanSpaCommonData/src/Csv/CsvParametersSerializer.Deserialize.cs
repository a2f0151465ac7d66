using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data.Csv
{
	public partial class CsvParametersSerializer
	{
		/// <summary>
		/// Reads the line written by Serialize ("Separator:;"); any other text is InvalidDataException.
		/// </summary>
		public CsvParameters Deserialize(Stream stream, Encoding encoding)
		{
			const string prefix = "Separator:";
			string dataLine = new StreamReader(stream, encoding).ReadToEnd();
			if (!dataLine.StartsWith(prefix, StringComparison.Ordinal))
				throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Invalid CSV parameters: {0}", dataLine));

			return new CsvParameters { Separator = dataLine.Substring(prefix.Length) };
		}
	}
}
