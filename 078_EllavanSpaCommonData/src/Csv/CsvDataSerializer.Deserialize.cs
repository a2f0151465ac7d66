using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data.Csv
{
	public partial class CsvDataSerializer
	{
		public CsvDataSerializer()
		{
			_delimiter = ";";
			_escapingCharacters = new[] { '"', '\r', '\n' };
		}

		private CsvDataSerializer(CsvDataSerializer source)
		{
			_delimiter = source._delimiter;
			_escapingCharacters = source._escapingCharacters;
		}

		/// <summary>
		/// Reads one record: fields split by the separator, a quoted field may hold the separator
		/// and doubled quotes. An unclosed quote or text after a closing quote is reported as
		/// InvalidDataException.
		/// </summary>
		public IEnumerable<string> Deserialize(Stream stream, Encoding encoding)
		{
			string line = new StreamReader(stream, encoding).ReadToEnd();
			var values = new List<string>();
			var value = new StringBuilder();
			int index = 0;
			while (true)
			{
				value.Length = 0;
				if (index < line.Length && line[index] == '"')
				{
					int end = ++index;
					while (true)
					{
						end = line.IndexOf('"', end);
						if (end < 0)
							throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Unclosed quote in CSV line: {0}", line));
						if (end + 1 < line.Length && line[end + 1] == '"')
						{
							value.Append(line, index, end + 1 - index);
							index = end = end + 2;
							continue;
						}
						value.Append(line, index, end - index);
						index = end + 1;
						break;
					}
					if (index < line.Length && string.CompareOrdinal(line, index, Separator, 0, Separator.Length) != 0)
						throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Unexpected text after a quoted field at {0} in CSV line: {1}", index, line));
				}
				else
				{
					int end = line.IndexOf(Separator, index, System.StringComparison.Ordinal);
					if (end < 0)
						end = line.Length;
					value.Append(line, index, end - index);
					index = end;
				}
				values.Add(value.ToString());
				if (index >= line.Length)
					return values;
				index += Separator.Length;
			}
		}
	}
}
