/*
 * Assembles the change sink for one collection task and turns its failures into health records.
 * Build returns a composite that hands each batch first to a SnapshotChangeHandler and then to a
 * BufferingChangeHandler, and every call creates new instances. The snapshot handler reports
 * warnings, errors and a global failure through this class's callbacks. Those callbacks record
 * health events tagged with the configured server name. The snapshot handler also calls the
 * supplied processDataProcessed action as its finished callback.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using CommonWarningException = ELMLib.CommonWarningException;


internal sealed class ChangeHandlerBuilder
{
    private readonly System.Action _processDataProcessed;
    private readonly CrvmSession _session;
    private readonly TaskDescriptor _config;
    private readonly System.Threading.CancellationToken _cancellationToken;
    private readonly Ellavan.Vma.Common.Logging.IHealthDataProvider _healthDataProvider;
    private readonly AuditArchiveConfiguration _archiveConfiguration;

    /// <summary>
    /// Only session, configuration and healthDataProvider are checked for null;
    /// archiveConfiguration and processDataProcessed are stored as given.
    /// </summary>
    internal ChangeHandlerBuilder(TaskDescriptor configuration, CrvmSession session, System.Threading.CancellationToken cancellationToken, Ellavan.Vma.Common.Logging.IHealthDataProvider healthDataProvider, AuditArchiveConfiguration archiveConfiguration, Action processDataProcessed)
    {
        if (null == session)
        {
            throw new ArgumentNullException("session");
        }
        if (null == configuration)
        {
            throw new ArgumentNullException("configuration");
        }
        if (null == healthDataProvider)
        {
            throw new ArgumentNullException("healthDataProvider");
        }
        _session = session;
        _config = configuration;
        _processDataProcessed = processDataProcessed;
        _archiveConfiguration = archiveConfiguration;
        _healthDataProvider = healthDataProvider;
        _cancellationToken = cancellationToken;
    }

    internal IChangeBatchSink Build()
    {
        // The composite calls these in array order, so the snapshot processor sees each batch
        // before the buffering writer stores it.
        var tasks = new IChangeBatchSink[]
        {
            CreateProcessorTask(),
            CreateWriterTask(),
        };
        return new CompositeChangeHandler(tasks, _cancellationToken);
    }

    private IChangeBatchSink CreateProcessorTask()
    {
        var argument = new SnapshotChangeHandler(_config, _session.DateTimeGenerated, _archiveConfiguration, _healthDataProvider, _cancellationToken);
        argument.AddWarningHandler(this.HandleWarning);
        argument.AddErrorHandler(this.HandleError);
        argument.AddFailedHandler(this.HandleGlobalError);
        argument.AddFinishedHandler(_processDataProcessed);
        return argument;
    }

    /// <summary>
    /// The buffer folder comes from EmailConfigurationHelper.GetEmailBufferPath applied to SavePath
    /// and FolderName, and FolderName also serves as the buffer file name.
    /// </summary>
    private IChangeBatchSink CreateWriterTask()
    {
        var emailBufferPath = _config.SavePath;
        var barrier = Ellavan.Vma.Common.Configurations.EmailConfigurationHelper.GetEmailBufferPath(emailBufferPath, _config.FolderName);
        return new BufferingChangeHandler(barrier, _config.FolderName, _cancellationToken);
    }

    /// <summary>
    /// Records a warning event built from the resource format string and the exception message,
    /// then writes the full exception text to the trace output.
    /// </summary>
    private void HandleWarning(CommonWarningException ex)
    {
        var event9 = Ellavan.Vma.Common.Logging.EventsHelper.GetCommonWarningEvent(string.Format(Messages.GetExceptionFormat(), ex.Message), _config.ServerName);
        _healthDataProvider.AppendRecord(event9);
        System.Diagnostics.Trace.TraceError(ex.ToString());
    }

    /// <summary>
    /// Used as the failed callback, raised when flushing older buffers hit an error; it records a
    /// fixed warning text with no exception details.
    /// </summary>
    private void HandleGlobalError()
    {
        var event9 = Ellavan.Vma.Common.Logging.EventsHelper.GetCommonWarningEvent(Messages.GetWarningMessage(), _config.ServerName);
        _healthDataProvider.AppendRecord(event9);
    }

    /// <summary>
    /// Same steps as HandleWarning, but it records an error event instead of a warning.
    /// </summary>
    private void HandleError(Exception ex)
    {
        var event9 = Ellavan.Vma.Common.Logging.EventsHelper.GetCommonErrorEvent(string.Format(Messages.GetExceptionFormat(), ex.Message), _config.ServerName);
        _healthDataProvider.AppendRecord(event9);
        System.Diagnostics.Trace.TraceError(ex.ToString());
    }
}
