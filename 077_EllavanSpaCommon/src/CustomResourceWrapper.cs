/*
 * Holds one object of type T and runs the caller's release action on it whenever it is replaced or
 * the wrapper is disposed or finalized. SetCore and Dispose() pass true to that action, and the
 * finalizer passes false.
 */
namespace Ellavan.Spa.Common
{
    using System;

    public class CustomResourceWrapper<T> : WrapperTemplate<T>, IDisposable where T : class
    {
        readonly Action<T, bool> releaseFunc;

        public CustomResourceWrapper(T obj, Action<T, bool> releaseFunc)
            : base(obj)
        {
            this.releaseFunc = releaseFunc;
        }

        public CustomResourceWrapper(Action<T, bool> releaseFunc)
            : this(null, releaseFunc)
        {
        }

        protected override void SetCore(T value)
        {
            SetCore(value, true);
        }

        /// <summary>
        /// The current item is released before the new value is stored. A null item skips the
        /// release.
        /// </summary>
        private void SetCore(T value, bool disposing)
        {
            var item = Get();
            if (item != null)
            {
                releaseFunc(item, disposing);
            }

            base.SetCore(value);
        }

        protected virtual void Dispose(bool disposing)
        {
            SetCore(null, disposing);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~CustomResourceWrapper()
        {
            // Exceptions from the release action on the finalizer path are swallowed.
            try
            {
                Dispose(false);
            }
            catch
            {
            }
        }
    }
}
