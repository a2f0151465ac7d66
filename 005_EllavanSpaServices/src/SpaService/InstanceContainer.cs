/*
 * Keeps a registry of instances of T that is shared through GetInstance, and guards registration,
 * removal and listing with a single lock. Each register or unregister call is logged at debug
 * level with the type name only.
 */
using System.Collections.Generic;
using System.Globalization;

using Common.Logging;

using Ellavan.Spa.Core;
using System.Linq;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.SpaService
{
    internal class InstanceContainer<T>
    {
        #region Fields
        /// <summary>
        /// Uses T's default equality, so registering an equal item twice keeps one entry, and
        /// removing an absent item does nothing.
        /// </summary>
        private readonly HashSet<T> instances = new HashSet<T>();

        private readonly ILockPolicy lockPolicy = new MonitorResourceLock();

        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        #endregion Fields
        #region Methods

        public IEnumerable<T> GetRegisteredInstances()
        {
            // Returns a list copied under the lock, so callers can enumerate it while other
            // threads register or unregister.
            var result = lockPolicy.ExecuteWithLock(() => instances.ToList());
            return result;
        }

        public void Register(T item)
        {
            Logger.DebugFormat(
                CultureInfo.InvariantCulture,
                "Register class instance of {0}",
                typeof(T).ToString()
                );
            lockPolicy.ExecuteWithLock(() => instances.Add(item));
        }

        public void Unregister(T item)
        {
            Logger.DebugFormat(
                CultureInfo.InvariantCulture,
                "Unregister class instance of {0}",
                typeof(T).ToString()
                );
            lockPolicy.ExecuteWithLock(() => instances.Remove(item));
        }

        #endregion Methods

        #region Static
        /// <summary>
        /// Gives one container per closed type T, created with new and guarded by a class-level
        /// lock so that concurrent first calls share one instance.
        /// </summary>
        public static InstanceContainer<T> GetInstance()
        {
            return SingletonHolder<
                InstanceContainer<T>,
                MultithreadedModel<ClassLevelLockPolicy<InstanceContainer<T>>>,
                CreationUsingNew<InstanceContainer<T>>>.GetInstance();
        }

        #endregion Static
    }
}
