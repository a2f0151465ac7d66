using System;

namespace Ellavan.ALE.Services.API.Security
{
	/// <summary>
	/// Marks a query item that is read under the examining credentials.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class RequiredImpersonationAttribute : Attribute
	{
	}
}
