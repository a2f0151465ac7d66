using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Service;
using Ellavan.Common.Sit.Status.Calculator;

namespace Ellavan.Common.Sit.Manager
{
    /// <summary>
    /// What a state-in-time manager factory makes: the service, its status calculator and the
    /// source that cancels its work.
    /// </summary>
    public sealed class SitServiceProducts
    {
        public IService Service { get; set; }

        public IStatusCalculator StatusCalculator { get; set; }

        public ICancellationTokenSource CancellationTokenSource { get; set; }
    }
}
