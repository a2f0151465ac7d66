/*
 * Builds creation objects from delegates: a factory alone yields a CreationPolicyAdapter, while a
 * factory plus a delete action yields a FactoryAdapter behind IFactory.
 */
using System;

namespace Ellavan.UAVR.ServerLib
{
    public static class CreationPolicyFactory
    {
        public static ICreationPolicy<T> Create<T>(Func<T> factoryMethod)
        {
            var returnValue = new CreationPolicyAdapter<T>(factoryMethod);
            return returnValue;
        }


        public static IFactory<T> Create<T>(Func<T> factoryMethod, Action<T> deleteMethod)
        {
            var returnValue = new FactoryAdapter<T>(factoryMethod, deleteMethod);
            return returnValue;
        }
    }
}
