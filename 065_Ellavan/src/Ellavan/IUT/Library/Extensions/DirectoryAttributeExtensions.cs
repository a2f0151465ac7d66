using System.DirectoryServices.Protocols;

namespace Ellavan.IUT.Library.Extensions
{
	public static class DirectoryAttributeExtensions
	{
		/// <summary>
		/// The attribute's first value (text, or bytes when it is not text); false when the entry
		/// has no value for it.
		/// </summary>
		public static bool TryGetValue(SearchResultAttributeCollection attributes, string name, out object value)
		{
			value = null;
			if (attributes == null || !attributes.Contains(name) || attributes[name].Count == 0)
				return false;
			value = attributes[name][0];
			return true;
		}
	}
}
