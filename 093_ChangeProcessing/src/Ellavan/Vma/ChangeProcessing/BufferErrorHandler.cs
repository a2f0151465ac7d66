/*
 * Handles storage read and open failures by writing the full exception text to the trace as an
 * error, without rethrowing.
 */
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using System;
using System.Diagnostics;


namespace Ellavan.Vma.ChangeProcessing
{
    public class BufferErrorHandler : IErrorHandler
    {
        public void HandleReadError(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
        public void HandleOpenStorageError(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }
}
