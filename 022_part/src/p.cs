using System.Globalization;

internal static class p
{
	internal static string be(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
