/*
 * Writes storage failures to the event log: an open failure becomes the ReadingProdConfigError
 * event and a read failure becomes the WarningReadingProcessing event, each with its exception.
 */
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using Ellavan.SQLA.Common.ErrorReporting;
using System;

internal sealed class StorageErrorReporter : IErrorHandler, IStorageErrorHandler
{
    private readonly EventWriter writer;

    public StorageErrorReporter(EventWriter eventWriter)
    {
        this.writer = eventWriter;
    }

    public void HandleOpenStorageError(Exception ex)
    {
        this.writer.WriteErrorEvent(EventMessages.ReadingProdConfigError, ex);
    }

    public void HandleReadError(Exception ex)
    {
        this.writer.WriteErrorEvent(EventMessages.WarningReadingProcessing, ex);
    }
}
