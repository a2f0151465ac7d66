using System;
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase
{
    /// <summary>
    /// The database ids of objects already written, by key, so later rows can link to them.
    /// </summary>
    public class ObjectIdCache<T>
    {
        private readonly Dictionary<T, int> ids = new Dictionary<T, int>();

        public void CacheObjectId(T key, int objectId)
        {
            lock (ids)
                ids[key] = objectId;
        }

        public bool TryGetCachedObjectId(T key, out int objectId)
        {
            lock (ids)
                return ids.TryGetValue(key, out objectId);
        }

        public bool IsObjectCached(T key)
        {
            lock (ids)
                return ids.ContainsKey(key);
        }
    }
}
