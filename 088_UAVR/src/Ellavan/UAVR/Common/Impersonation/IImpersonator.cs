/*
 * Pairs Impersonate with Undo; implementations must also be disposable.
 */
#nullable disable
using System;

namespace Ellavan.UAVR.Common.Impersonation
{
    public interface IImpersonator : IDisposable
    {
        void Impersonate();

        void Undo();
    }
}
