/*
 * Writes parameters as the prefix "Separator:" followed by the value, for example "Separator:;"
 * for the defaults, with no line terminator. A null value throws.
 */
using System;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data.Csv
{
	public partial class CsvParametersSerializer : IObjectSerializer<CsvParameters>
	{
		#region Implementation of IObjectSerializer<CsvParameters>

		public void Serialize(Stream stream, Encoding encoding, CsvParameters value)
		{
			if (value == null) { throw new ArgumentNullException("value"); }

			string dataLine = "Separator:" + value.Separator;
			StreamUtils.Write(stream, dataLine, encoding);
		}

		#endregion
	}
}
