/*
 * Writes one CSV row by joining values with Separator, quoting any value that contains an escaping
 * character or the separator. No row terminator is written, and an empty sequence writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data.Csv
{
	public partial class CsvDataSerializer : ICsvDataSerializer<IEnumerable<string>>
	{
		String _delimiter;

		private readonly char[] _escapingCharacters;

		public string Separator
		{
			get { return _delimiter; }
			set { _delimiter = value; }
		}

		#region Implementation of ICsvDataSerializer<IEnumerable<string>>


		public void Serialize(Stream stream, Encoding encoding, IEnumerable<string> values)
		{
			if (values == null) { throw new ArgumentNullException("values"); }

			// The separator is written before every value except the first, so there is none at
			// the start or end of the row.
			bool isFirstItem = true;

			foreach (string item in values)
			{
				string val = item;

				if (!isFirstItem) { StreamUtils.Write(stream, Separator, encoding); }

				// A null value becomes an empty field instead of throwing.
				if (val == null) { val = string.Empty; }

				string preparedValue = val;
				if (preparedValue.IndexOfAny(_escapingCharacters) >= 0 ||
					preparedValue.IndexOf(Separator, StringComparison.Ordinal) >= 0)
				{
					// Embedded quotes are doubled and the whole value is wrapped; with ";" as
					// separator, a"b; becomes "a""b;".
					preparedValue = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", preparedValue.Replace("\"", "\"\""));
				}

				StreamUtils.Write(stream, preparedValue, encoding);

				isFirstItem = false;
			}
		}

		public ICsvDataSerializer<IEnumerable<string>> Clone()
		{
			return new CsvDataSerializer(this);
		}

		#endregion
	}
}
