using System.Collections.Generic;
using System.Linq;

namespace ELMLib
{
	internal static class EnumerableExtensions
	{
		internal static bool HasElements<T>(this IEnumerable<T> items)
		{
			return items != null && items.Any();
		}
	}
}
