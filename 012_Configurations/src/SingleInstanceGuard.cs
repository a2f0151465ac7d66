/*
 * Builds a SingleInstance named from a resource prefix plus the name with backslashes turned into
 * dashes. If it cannot be claimed immediately, the constructor exits the process with code 0.
 * Dispose releases it.
 */
using System;
using SCMLib.StateInTime.Library.Common.Threading;
using Ellavan.Vma.Host.Properties;

sealed class SingleInstanceGuard : IDisposable
{
    private SingleInstance _checker;

    public SingleInstanceGuard(string name)
    {
        SetSingleInstance(new SingleInstance(Resources.SingleInstanceCheckerName + name.Replace('\\', '-')));

        if (!GetSingleInstance().TryMakeSingleInstance(0))
        {
            Environment.Exit(0);
        }
    }

    private SingleInstance GetSingleInstance()
    {
        return _checker;
    }

    private void SetSingleInstance(SingleInstance checker)
    {
        _checker = checker;
    }

    public void Dispose()
    {
        GetSingleInstance()?.Dispose();
    }
}
