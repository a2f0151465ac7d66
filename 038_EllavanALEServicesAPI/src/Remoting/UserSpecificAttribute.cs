using System;

namespace Ellavan.ALE.Services.API.Remoting
{
	/// <summary>
	/// Marks an item type that is read inside the session of the logged-on user.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class UserSpecificAttribute : Attribute
	{
	}
}
