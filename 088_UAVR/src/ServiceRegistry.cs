/*
 * Stores one service object per type name in a sorted dictionary and one configuration logger;
 * both registrations keep the first value and return false for later ones.
 */
using System.Collections.Generic;
using Ellavan.UAVR.Common.Helpers;
using UAVR.Common;

internal sealed class ServiceRegistry : IServiceFactory
{
    #region Fields (2) 

    private ILogger configurationLogger;
    private IDictionary<string, object> services = new SortedDictionary<string, object>();

    #endregion Fields 

    #region Public Methods (4) 

    public override bool RegisterService<T>(T service)
    {
        object target = null;

        // The key is Type.Name without namespace, so two types sharing a simple name share one
        // slot.
        if (services.TryGetValue(typeof(T).Name, out target))
        {
            return false;
        }

        services.Add(typeof(T).Name, service);

        return true;
    }

    public override bool GetService<T>(out T service)
    {
        service = default(T);

        object target = null;

        if (services.TryGetValue(typeof(T).Name, out target))
        {
            // Returns true even when the stored object is not a T; service is then null.
            service = target as T;
            return true;
        }

        return false;
    }

    public override bool RegisterConfigurationLogger(ILogger logger)
    {
        if (this.configurationLogger == null)
        {
            this.configurationLogger = logger;
            return true;
        }

        return false;
    }

    public override ILogger GetConfigurationLogger()
    {
        return this.configurationLogger;
    }

    #endregion Public Methods 
}
