using System;
using Ellavan.ALE.Infrastructure.API;

namespace Ellavan.ALE.Services.API.Queries
{
	/// <summary>
	/// A criteria cannot be composed or converted into a query.
	/// </summary>
	[Serializable]
	public class BuildQueryException : AleException
	{
		public BuildQueryException(string message)
			: base(message)
		{
		}
	}
}
