using System;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Each Create gives a TimeoutHelper already started, so it expires one timeout after it was
    /// created.
    /// </summary>
    public class TimeoutHelperFactory<TThreadingModel> : ICreationPolicy<IExpirationPolicy>
        where TThreadingModel : IThreadingModel, new()
    {
        private readonly TimeSpan timeout;

        public TimeoutHelperFactory(TimeSpan timeout)
        {
            this.timeout = timeout;
        }

        public IExpirationPolicy Create()
        {
            var helper = new TimeoutHelper<TThreadingModel>(timeout);
            helper.Restart();
            return helper;
        }
    }
}
