/*
 * Satisfies IImpersonator and IDisposable with empty bodies, so Impersonate, Undo and Dispose
 * change no state.
 */
using System;
using Ellavan.UAVR.Common.Impersonation;

internal sealed class NoOpImpersonator : IImpersonator, IDisposable
{
    #region IDisposable Members

    public void Dispose()
    {
    }

    #endregion

    #region IImpersonator Members

    public void Impersonate()
    {
    }

    public void Undo()
    {
    }
    #endregion
}
