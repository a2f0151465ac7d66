/*
 * Shares one disposable object between holders by counting references, disposing it when the count
 * returned by the threading model drops to zero. The count changes only through the
 * IThreadingModel's Increment and Decrement, which the one-argument constructor backs with
 * MultithreadedModel over MonitorResourceLock.
 */
#region Usings

using System;

#endregion

namespace Ellavan.Spa.Common
{
    public class ReferenceCountWrapper<T> where T : class, IDisposable
    {
        #region Fields

        private volatile T obj;
        private int referenceCount;

        private readonly IThreadingModel threadingModel;

        #endregion

        #region Constructors

        public ReferenceCountWrapper(T obj)
            : this(obj, new MultithreadedModel<MonitorResourceLock>())
        {
        }


        public ReferenceCountWrapper(T obj, IThreadingModel threadingModel)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (threadingModel == null)
            {
                throw new ArgumentNullException("threadingModel");
            }

            this.obj = obj;
            this.threadingModel = threadingModel;

            // The creator holds the first reference: after construction one AddRef and then two
            // Release calls reach 0 and dispose the object. After that Get returns null, and a
            // further Release that yields a negative count throws.
            this.AddRef();
        }

        #endregion

        #region Interface

        public T Get()
        {
            return obj;
        }


        public int AddRef()
        {
            return this.threadingModel.Increment(ref this.referenceCount);
        }


        public int Release()
        {
            int refCount = this.threadingModel.Decrement(ref this.referenceCount);

            if (refCount < 0)
            {
                throw new InvalidOperationException("Object is already released");
            }
            if (refCount == 0)
            {
                this.obj.Dispose();
                this.obj = null;
            }

            return refCount;
        }

        #endregion
    }
}
