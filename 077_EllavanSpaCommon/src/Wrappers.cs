/*
 * Gathers factory methods for the wrapper types and a simple holder, WrapperTemplate, whose Detach
 * hands back the held object and clears the field. The CreateResourceWrapper overloads differ only
 * in how the release action is chosen: a caller-supplied action,
 * Utils.DisposeManagedResourceIfNeeded, or the owned flag of ResourceWrapper.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;


    public static class WrappersHelper
    {
        public static CustomResourceWrapper<T> CreateResourceWrapper<T>(T obj) where T : class
        {
            return new CustomResourceWrapper<T>(obj, Utils.DisposeManagedResourceIfNeeded);
        }


        public static CustomResourceWrapper<T> CreateResourceWrapper<T>(T obj, Action<T, bool> releaseFunc) where T : class
        {
            return new CustomResourceWrapper<T>(obj, releaseFunc);
        }


        public static ResourceWrapper<T> CreateResourceWrapper<T>(T obj, bool ownsResource) where T : class, IDisposable
        {
            return new ResourceWrapper<T>(obj, ownsResource);
        }


        public static WrapperTemplate<T> Create<T>(T obj) where T : class
        {
            return new WrapperTemplate<T>(obj);
        }


        public static CustomResourceWrapper<IEnumerable<T>> Create<T>(IEnumerable<T> source) where T : class, IDisposable
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // The whole sequence is wrapped as one resource, with Utils.Dispose<T> as its release
            // action; a null source is rejected here, before the wrapper is built.
            return new CustomResourceWrapper<IEnumerable<T>>(source, Utils.Dispose<T>);
        }
    }


    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "template classes can have more coupling")]
    public class WrapperTemplate<T>  where T: class
    {
        private T obj;

        public WrapperTemplate(T obj)
        {
            this.obj = obj;
        }

        public T Get()
        {
            return obj;
        }


        public void Set(T value)
        {
            SetCore(value);
        }


        /// <summary>
        /// Returns the current object and sets the field to null, the default for a class, so a
        /// later Get returns null until Set is called.
        /// </summary>
        public T Detach()
        {
            T previous = obj;
            obj = default(T);
            return previous;
        }


        protected virtual void SetCore(T value)
        {
            this.obj = value;
        }
    }
}
