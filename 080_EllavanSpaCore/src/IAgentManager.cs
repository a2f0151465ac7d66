/*
 * Declares a single operation that deploys an agent when needed, given a cancellation token.
 */
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Core
{
    public interface IAgentManager
    {
        void DeployAgentIfNeeded(CancellationToken cancellationToken);
    }
}
