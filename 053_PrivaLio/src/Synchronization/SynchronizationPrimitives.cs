using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PrivaLio.Synchronization
{
    /// <summary>
    /// Encapsulates the most common synchro primitives widely used in .NET development
    /// </summary>
    public static class SynchronizationPrimitives
    {
        /// <summary>
        /// Creates a mutex that is secured with the covering mutex defensor to be used cross-process.
        /// </summary>
        /// <param name="name">The identifier of a mutex to retrieve a handle to.</param>
        /// <returns>A handle to the accessed mutex.</returns>
        public static Mutex CreateMutex(string name)
        {
            // Opens the mutex if it already exists, unowned, otherwise creates it.
            Mutex mutex = new Mutex(false, name);
            MutexSecurity mutexSecurity = new MutexSecurity();
            // Allowing everyone full control lets processes under any account open and wait on the
            // mutex.
            MutexAccessRule mutexAccessRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow);
            mutexSecurity.AddAccessRule(mutexAccessRule);
            // Applied after creation; if the mutex already existed, its security is replaced as
            // well.
            mutex.SetAccessControl(mutexSecurity);
            return mutex;
        }

        /// <summary>
        /// Creates a semaphore that is secured with the covering semaphore defensor to be used cross-process.
        /// </summary>
        /// <param name="initialCount">The initial number of writers to grant access.</param>
        /// <param name="maximumCount">The maximum number of writers to grant accces. If initialCount is equal to maximumCount then the semaphore
        /// effectively synchronizes one thread at a time.</param>
        /// <param name="name">The identifier of a semaphore to access with specified name, or a value indicating that no name will be assigned.</param>
        /// <returns>A handle to the semaphore with set access rules.</returns>
        public static Semaphore CreateSemaphore(int initialCount, int maximumCount, string name)
        {
            // Requires 0 <= initialCount <= maximumCount and maximumCount >= 1, otherwise the
            // constructor throws.
            Semaphore semaphore = new Semaphore(initialCount, maximumCount, name);
            SemaphoreSecurity semaphoreSecurity = new SemaphoreSecurity();
            // Everyone gets full control so other accounts can open the named semaphore.
            semaphoreSecurity.AddAccessRule(
                new SemaphoreAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    SemaphoreRights.FullControl,
                    AccessControlType.Allow));
            semaphore.SetAccessControl(semaphoreSecurity);
            return semaphore;
        }
    }
}
