namespace Ellavan.Spa.Common
{
    /// <summary>
    /// A retention setting read together with the number of threads that apply it, so both come
    /// from one look at the configuration.
    /// </summary>
    public class ThreadedRetention<TRetention, TThreads>
    {
        public ThreadedRetention(TRetention retention, TThreads maxThreads)
        {
            Retention = retention;
            MaxThreads = maxThreads;
        }

        public TRetention Retention { get; private set; }

        public TThreads MaxThreads { get; private set; }
    }
}
