using System.Text.RegularExpressions;

namespace Ellavan.Spa.Common
{
	public static class RegexUtils
	{
		/// <summary>
		/// Matches the whole string against a pattern where * stands for any run of characters and
		/// ? for one character, ignoring case.
		/// </summary>
		public static bool IsMatchWildcard(this string pattern, string str)
		{
			string regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			return Regex.IsMatch(str, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}
	}
}
