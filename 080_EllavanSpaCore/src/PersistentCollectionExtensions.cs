/*
 * Exposes save and load operations on persistent collections as thin wrappers over
 * PersistentCollectionHelper. Each call builds a new LogEventFactory and passes it to the helper
 * with the caller's log writer, the collection name and any exception types to handle. The Boolean
 * result is whatever the helper returns, and no state is kept between calls.
 */
using Ellavan.Spa.Common.Data;
using System;
using System.Diagnostics.CodeAnalysis;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Core
{
    public static class PersistentCollectionExtensions
    {
        /// <summary>
        /// This is the extension form of the save. A null collectionName is passed on unchanged.
        /// </summary>
        public static bool TrySave<T>(this IPersistentCollection<T> collection,
                IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logWriter,
                string collectionName = null)
            => PersistentCollectionHelper.TrySave(collection, logWriter, new Ellavan.Spa.Core.Logging.LogEventFactory(), collectionName);


        public static bool TryLoad<T>(this IPersistentCollection<T> collection,
                IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logWriter,
                string collectionName = null)
            => PersistentCollectionHelper.TryLoad(collection, logWriter, new Ellavan.Spa.Core.Logging.LogEventFactory(), collectionName);


        /// <summary>
        /// When no exception types are listed, params supplies an empty array, which is passed on
        /// as is.
        /// </summary>
        public static bool TryLoad2<T>(this IPersistentCollection<T> collection,
                IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logWriter,
                string collectionName,
                params Type[] handleExceptionsTypes)
            => PersistentCollectionHelper.TryLoad2(collection, logWriter, new Ellavan.Spa.Core.Logging.LogEventFactory(),
                collectionName,
                handleExceptionsTypes
          );


        /// <summary>
        /// Unlike TryLoad, the name comes first and the log writer is optional, defaulting to null.
        /// The helper receives the factory before the name.
        /// </summary>
        public static bool TryLoadCollection<T>(this IPersistentCollection<T> collection, string collectionName,
                IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logWriter = default(IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo>)
         )
            => PersistentCollectionHelper.TryLoadCollection(collection, new Ellavan.Spa.Core.Logging.LogEventFactory(), collectionName, logWriter);

        /// <summary>
        /// This method has no this modifier, so it is called as
        /// PersistentCollectionExtensions.TryLoadCollection2(...) and not on a collection instance.
        /// </summary>
        public static bool TryLoadCollection2<T>(IPersistentCollection<T> collection, string collectionName,
                IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logWriter, params Type[] handleExceptionsTypes
         )
            => PersistentCollectionHelper.TryLoadCollection2(collection, collectionName, logWriter, new Ellavan.Spa.Core.Logging.LogEventFactory(), handleExceptionsTypes);

    }
}
