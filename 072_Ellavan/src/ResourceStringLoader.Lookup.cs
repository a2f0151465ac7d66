using System.Globalization;

/// <summary>
/// The obfuscator's string lookup in place of its decoder (left out of the build): it returns the
/// id as invariant text and decodes nothing.
/// </summary>
internal static class ResourceStringLoader
{
	internal static string GetString(int x)
	{
		return x.ToString(CultureInfo.InvariantCulture);
	}
}
