using System.Collections.Generic;

namespace Ellavan.ALE.Services.API.Queries
{
	internal static class ListGuard
	{
		public static bool IsNotEmpty<T>(ICollection<T> list)
		{
			return list != null && list.Count > 0;
		}
	}
}
