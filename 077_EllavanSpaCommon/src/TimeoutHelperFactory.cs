using System;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Makes expiration policies that expire the given time after they are made (a started
    /// TimeoutHelper), for the caches' items.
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
            var result = new TimeoutHelper<TThreadingModel>(timeout);
            result.Restart();
            return result;
        }
    }
}
