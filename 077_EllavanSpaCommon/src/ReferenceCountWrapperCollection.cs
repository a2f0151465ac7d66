using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Collections
{
    /// <summary>
    /// Holds one counted reference to each added object; removing an object releases that
    /// reference, and GetItems hands out wrappers with a reference of their own to release.
    /// </summary>
    public class ReferenceCountWrapperCollection<T> where T : class, IDisposable
    {
        private readonly IThreadingModel threadingModel;
        private readonly ILockPolicy lockObject;
        private readonly List<ReferenceCountWrapper<T>> wrappers = new List<ReferenceCountWrapper<T>>();

        public ReferenceCountWrapperCollection(IThreadingModel threadingModel)
        {
            if (threadingModel == null)
            {
                throw new ArgumentNullException("threadingModel");
            }

            this.threadingModel = threadingModel;
            lockObject = threadingModel.CreateLockObject();
        }

        public void Add(T item)
        {
            var wrapper = new ReferenceCountWrapper<T>(item, threadingModel);
            lockObject.ExecuteWithLock(() => wrappers.Add(wrapper));
        }

        public void RemoveWhere(Func<T, bool> predicate)
        {
            List<ReferenceCountWrapper<T>> removed = lockObject.ExecuteWithLock(() =>
            {
                var matching = wrappers.Where(w => predicate(w.Get())).ToList();
                wrappers.RemoveAll(matching.Contains);
                return matching;
            });
            ReferenceCountWrapperExtensions.ReleaseAll(removed);
        }

        public IEnumerable<ReferenceCountWrapper<T>> GetItems(Func<T, bool> predicate)
        {
            return lockObject.ExecuteWithLock(() =>
            {
                var matching = wrappers.Where(w => predicate(w.Get())).ToList();
                matching.ForEach(w => w.AddRef());
                return matching;
            });
        }
    }
}
