/*
 * Holds the process-wide factory, a ServiceRegistry created on first access of Instance through a
 * default Lazy, which is thread-safe.
 */
using System;

namespace Ellavan.UAVR.Common.Helpers.Impl
{
    public abstract class IServiceFactory
    {
        private static readonly Lazy<Helpers.IServiceFactory> INSTANCE = new Lazy<Helpers.IServiceFactory>(() => new ServiceRegistry());

        public static Helpers.IServiceFactory Instance
        {
            get
            {
                return IServiceFactory.INSTANCE.Value;
            }
        }
    }
}
