using System;
using System.Security.Principal;

namespace Ellavan.Spa.Common.Impersonation
{
	/// <summary>
	/// Base for classes that run their work as the account whose token the creation policy gives.
	/// The token stays owned by the policy's owner.
	/// </summary>
	public abstract class Impersonable
	{
		private readonly ICreationPolicy<ImpersonationToken> tokenCreationPolicy;

		protected Impersonable(ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
		{
			this.tokenCreationPolicy = Throw.IfNullElseReturn(tokenCreationPolicy, "tokenCreationPolicy");
		}

		protected IDisposable CreateImpersonationContext()
		{
			return WindowsIdentity.Impersonate(this.tokenCreationPolicy.Create().TokenHandle);
		}
	}
}
