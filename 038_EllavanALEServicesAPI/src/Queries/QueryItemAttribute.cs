using System;

namespace Ellavan.ALE.Services.API.Queries
{
	/// <summary>
	/// Marks a type whose items a computer manager can query.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class QueryItemAttribute : Attribute
	{
	}
}
