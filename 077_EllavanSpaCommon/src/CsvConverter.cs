/*
 * Turns a Version into four separator-joined numbers and back, through CsvHelper's escaping.
 */
using System;

namespace Ellavan.Spa.Common
{
	public static class CsvConverter
	{
		public static string ToCsv(Version version)
		{
			return CsvHelper.Join(
				version.Major.ToString(),
				version.Minor.ToString(),
				version.Build.ToString(),
				version.Revision.ToString());
		}

		public static Version ToVersion(string csv)
		{
			// Split throws when fewer than four fields are present, and fields beyond four are
			// ignored.
			string[] elements = CsvHelper.Split(csv, 4);
			return new Version(
				int.Parse(elements[0]),
				int.Parse(elements[1]),
				int.Parse(elements[2]),
				int.Parse(elements[3])
			);
		}
	}
}
