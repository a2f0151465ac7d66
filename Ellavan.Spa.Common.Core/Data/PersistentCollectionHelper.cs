using System;
using System.Linq;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Core.Delegates;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// Loads and saves persistent collections, writing a health event instead of throwing where
    /// that fails.
    /// </summary>
    public static class PersistentCollectionHelper
    {
        private static readonly global::Common.Logging.ILog Log = global::Common.Logging.LogManager.GetLogger(typeof(PersistentCollectionHelper));

        public static bool TrySave<T>(IPersistentCollection<T> collection, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, string collectionName)
        {
            return Try(collection.Save, logWriter, e => logEventFactory.GetSaveCollectionError(GetName(collection, collectionName), e), null);
        }

        public static bool TryLoad<T>(IPersistentCollection<T> collection, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, string collectionName)
        {
            return Try(collection.Load, logWriter, e => logEventFactory.GetLoadCollectionError(GetName(collection, collectionName), e), null);
        }

        /// <summary>
        /// Only exceptions of the listed types are logged and swallowed; others propagate.
        /// </summary>
        public static bool TryLoad2<T>(IPersistentCollection<T> collection, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, string collectionName, params Type[] handleExceptionsTypes)
        {
            return Try(collection.Load, logWriter, e => logEventFactory.GetLoadCollectionError(GetName(collection, collectionName), e), handleExceptionsTypes);
        }

        /// <summary>
        /// Loads a collection whose store may not exist yet: a missing store leaves it empty.
        /// </summary>
        public static bool TryLoadCollection<T>(IPersistentCollection<T> collection, ILogEventFactory logEventFactory, string collectionName, IDataSetWriter<LogEventInfo> logWriter)
        {
            if (!collection.IsExists())
            {
                return true;
            }
            return TryLoad(collection, logWriter, logEventFactory, collectionName);
        }

        public static bool TryLoadCollection2<T>(IPersistentCollection<T> collection, string collectionName, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, params Type[] handleExceptionsTypes)
        {
            if (!collection.IsExists())
            {
                return true;
            }
            return TryLoad2(collection, logWriter, logEventFactory, collectionName, handleExceptionsTypes);
        }

        private static string GetName(object collection, string collectionName)
        {
            return collectionName ?? collection.GetType().Name;
        }

        private static bool Try(Action action, IDataSetWriter<LogEventInfo> logWriter, Func<string, LogEventInfo> getEvent, Type[] handled)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                if (handled != null && handled.Length > 0 && !handled.Any(x => x.IsInstanceOfType(ex)))
                {
                    throw;
                }
                Log.Warn("Persistent collection failed.", ex);
                LogUtils.LogEvent(logWriter, getEvent(ex.Message));
                return false;
            }
        }
    }
}
