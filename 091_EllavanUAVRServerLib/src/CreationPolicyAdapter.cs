/*
 * Wraps a delegate as an ICreationPolicy; every Create call invokes the stored factory once and
 * returns what it produces.
 */
using System;

namespace Ellavan.UAVR.ServerLib
{
    public class CreationPolicyAdapter<T> : ICreationPolicy<T>
    {
        private readonly Func<T> factoryMethod;

        public CreationPolicyAdapter(Func<T> factoryMethod)
        {
            this.factoryMethod = factoryMethod;
        }

        public T Create()
        {
            var returnValue = factoryMethod();
            return returnValue;
        }
    }
}
