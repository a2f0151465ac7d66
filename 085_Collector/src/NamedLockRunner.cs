/*
 * Runs an action while holding a mutex, through SyncHelper.ExecuteWithMutex. The mutex name comes
 * from one of three schemes: a name prefix plus a name, an alias prefix plus an alias, or one
 * fixed global name.
 */
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using System;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.Helpers;

internal static class NamedLockRunner
{
    public static void RunExclusiveByName(string name, CancellationToken cancelToken, Action action)
    {
        string mutexName = Constants.NameMutexPrefix + name;
        SyncHelper.ExecuteWithMutex(action, mutexName, cancelToken);
    }

    public static void RunExclusiveByAlias(string alias, CancellationToken cancelToken, Action action)
    {
        string mutexName = Constants.AliasMutexPrefix + alias;
        SyncHelper.ExecuteWithMutex(action, mutexName, cancelToken);
    }

    public static void RunExclusiveGlobal(CancellationToken cancelToken, Action action)
    {
        // Every caller of this method uses the same mutex name, whatever name or alias it works
        // with.
        SyncHelper.ExecuteWithMutex(action, Constants.GlobalMutexName, cancelToken);
    }
}
