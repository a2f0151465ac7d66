/*
 * Disposable process handle that can be started, killed, or waited on with a millisecond timeout.
 */
using System;

internal interface IProcess : IDisposable
{
    bool HasExited { get; }

    void Start();

    void Kill();

    int WaitForExit(int milliseconds);
}
