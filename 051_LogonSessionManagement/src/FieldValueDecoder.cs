using System.Globalization;
using System.Text;

/// <summary>
/// Decodes a record value written with the product's escaping: each reserved character stands as
/// '^' and its code in four hex digits, e.g. "^007E" for '~'.
/// </summary>
internal static class FieldValueDecoder
{
	public static string DecodeString(string value)
	{
		StringBuilder sb = new StringBuilder(value.Length);
		for (int i = 0; i < value.Length; i++)
		{
			int code;
			if (value[i] == '^' && i + 4 < value.Length
				&& int.TryParse(value.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
			{
				sb.Append((char)code);
				i += 4;
			}
			else
			{
				sb.Append(value[i]);
			}
		}
		return sb.ToString();
	}

	public static string Decode(string value)
	{
		return DecodeString(value);
	}
}
