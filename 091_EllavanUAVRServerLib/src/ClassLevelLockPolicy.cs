namespace Ellavan.UAVR.ServerLib
{
    /// <summary>
    /// Class-level lock
    /// </summary>
    /// <typeparam name="T">Class type</typeparam>
    public class ClassLevelLockPolicy<T> : ILockPolicy where T : class
    {
        /// <summary>
        /// Lock
        /// </summary>
        public void Lock()
        {
            _monitor.Lock();
        }

        /// <summary>
        /// Unlock
        /// </summary>
        public void Unlock()
        {
            _monitor.Unlock();
        }

        /// <summary>
        /// Static per closed generic type, so every instance for the same T shares one monitor,
        /// while different T get separate ones.
        /// </summary>
        private static MonitorResourceLock _monitor = new MonitorResourceLock();
    }
}
