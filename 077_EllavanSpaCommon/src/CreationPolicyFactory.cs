/*
 * Static shortcuts that wrap delegates in the adapter classes and return them typed as interfaces,
 * so callers depend only on ICreationPolicy, IContextCreationPolicy or IFactory.
 */
using System;

namespace Ellavan.Spa.Common
{
    public static class CreationPolicyFactory
    {
        public static ICreationPolicy<T> Create<T>(Func<T> factoryMethod)
        {
            return new CreationPolicyAdapter<T>(factoryMethod);
        }

        public static IFactory<T> Create<T>(Func<T> factoryMethod, Action<T> deleteMethod)
        {
            return new FactoryAdapter<T>(factoryMethod, deleteMethod);
        }
    }

    public static class ContextCreationPolicyFactory
    {
        public static IContextCreationPolicy<T, TContext> Create<T, TContext>(Func<TContext, T> factoryMethod)
        {
            return new ContextCreationPolicyAdapter<T, TContext>(factoryMethod);
        }

        /// <summary>
        /// Same as CreationPolicyFactory's two-delegate overload: it gives an IFactory that creates
        /// and deletes through the given delegates.
        /// </summary>
        public static IFactory<T> Create<T>(Func<T> factoryMethod, Action<T> deleteMethod)
        {
            return new FactoryAdapter<T>(factoryMethod, deleteMethod);
        }
    }
}
