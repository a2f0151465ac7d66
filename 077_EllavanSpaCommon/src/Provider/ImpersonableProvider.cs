/*
 * Wraps another provider so that each of its Get calls runs inside an impersonation context
 * created from the token policy passed to the Impersonable base.
 */
using Ellavan.Spa.Common.Impersonation;

namespace Ellavan.Spa.Common.Provider
{
    /// <summary>
    /// Provides the target's instance under impersonation
    /// </summary>
    public class ImpersonableProvider<T> : Impersonable, IProvider<T>
    {
        private readonly IProvider<T> target;

        public ImpersonableProvider(IProvider<T> target, ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(tokenCreationPolicy)
        {
            this.target = Throw.IfNullElseReturn(target, "target");
        }

        public T Get()
        {
            // The target's value is read inside the using block, and the impersonation context is
            // disposed as soon as that call returns or throws.
            using (this.CreateImpersonationContext())
            {
                return this.target.Get();
            }
        }
    }
}
