/*
 * Specialises CustomResourceWrapper so that the owned flag picks the release action: when owned,
 * the wrapped object goes to Utils.DisposeManagedResource with the disposing flag; when not owned,
 * the action does nothing and the object is left for its owner to dispose.
 */
namespace Ellavan.Spa.Common
{
    #region Usings

    using System;

    #endregion
    
    public class ResourceWrapper<T> : CustomResourceWrapper<T> where T : class, IDisposable
    {
        public ResourceWrapper(T obj, bool owned)
            : base(obj, GetDisposeStrategy(owned))
        {
        }


        private static Action<T, bool> GetDisposeStrategy(bool owned)
        {
            if (owned)
            {
                return DefaultDispose;
            }

            return NoDisposeStrategy;
        }


        private static void DefaultDispose(T obj, bool disposing)
        {
            Utils.DisposeManagedResource(obj, disposing);
        }


        private static void NoDisposeStrategy(T obj, bool disposing)
        {
        }
    }
}
