/*
 * Base for collectors that gather snapshot details from one server. A subclass supplies the object
 * type and a lazy sequence of details. Collect walks that sequence, raises CollectDetail for each
 * item and checks the cancellation token after each one. It logs the start, a cancellation, an
 * error or completion with a shared context string. Subclasses can filter paths through an
 * optional omit list and report non-fatal problems through CollectError.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;
using Ellavan.SQLA.Library.TxtConfig;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

internal abstract class DetailProviderBase : ISnapshotObjectCollector
{
    protected readonly string ServerName;
    protected readonly ICommandRepository CommandRepository;
    private readonly OmitStoreList omitStoreList;
    private readonly CancellationToken cancellationToken;

    public DetailProviderBase(string serverName, OmitStoreList omitStoreList, ICommandRepository commandRepository, CancellationToken cancellationToken)
    {
        // The server name and the command repository are required. The omit list may be null, and
        // then IsOmitted lets every path through.
        if (String.IsNullOrEmpty(serverName))
        {
            throw new ArgumentNullException("serverName");
        }

        if (commandRepository == null)
        {
            throw new ArgumentNullException("commandRepository");
        }

        this.ServerName = serverName;
        this.CommandRepository = commandRepository;
        this.omitStoreList = omitStoreList;
        this.cancellationToken = cancellationToken;
    }

    #region Events

    public event EventHandler<CollectDetailEventArgs> CollectDetail;

    public event EventHandler<CollectErrorEventArgs> CollectError;

    #endregion

    #region Public methods

    public void Collect()
    {
        Logger.TraceInformation(ResourceStrings2.GetString(-49797470) + GetLogContext() + " Begin");
        try
        {
            // The sequence is lazy, so the queries in EnumerateDetails run during this loop and
            // their failures surface here. Cancellation is checked only after a detail is raised,
            // so the current detail is always delivered first.
            foreach (var detail in this.EnumerateDetails())
            {
                RaiseCollectDetail(detail);
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
        catch (OperationCanceledException)
        {
            // A cancellation is logged and rethrown with a bare throw, and it skips the error
            // logging below.
            Logger.TraceInformation(ResourceStrings2.GetString(-49797470) + GetLogContext() + " Cancelled");
            throw;
        }
        catch (SqlCommandException ex)
        {
            // SQL failures are logged together with their command text. This clause has to stay
            // ahead of the general Exception clause, or it would never be reached.
            LogSqlError(ex);
            throw ex;
        }
        catch (Exception ex)
        {
            LogError(ex);
            throw ex;
        }
        // Reached only when the enumeration finishes without an exception.
        Logger.TraceInformation(ResourceStrings2.GetString(-49797470) + GetLogContext() + " Completed");
    }

    #endregion

    #region Abstract members

    protected abstract string GetSnapshotObjectType();

    protected abstract IEnumerable<Detail> EnumerateDetails();
    #endregion

    #region Protected methods

    protected void RaiseCollectDetail(Detail args)
    {
        // The handler is copied to a local before the null check, so an unsubscribe between the
        // check and the call cannot leave a null delegate. With no subscribers the detail is
        // dropped.
        var detail = this.CollectDetail;
        if (detail != null)

            detail(this, new CollectDetailEventArgs { Detail = args });
    }

    protected void RaiseCollectError(String message, Exception error)
    {
        var collectError = this.CollectError;
        if (collectError != null)

            collectError(this, new CollectErrorEventArgs { Error = error, Message = message });
    }


    protected bool IsOmitted(string path)
    {
        if (omitStoreList != null)
            return omitStoreList.PathOmit(path);
        return false;
    }

    protected void LogSqlError(SqlCommandException error)
    {
        String errorText = BuildErrorPrefix();
        String commandText = error.CommandText;
        String fullErrorText = errorText + Environment.NewLine + "Command text - " + commandText + Environment.NewLine + error.ToString();

        Logger.TraceError(ResourceStrings2.GetString(-49797470) + GetLogContext() + " completed - " + "error at: " + fullErrorText);
    }

    protected void LogError(Exception error)
    {
        String errorText = BuildErrorPrefix() + Environment.NewLine + error.ToString();
        Logger.TraceError(ResourceStrings2.GetString(-49797470) + GetLogContext() + " completed - " + "error at: " + errorText);
    }

    protected virtual string BuildErrorPrefix()
    {
        // Fills the localized template with the object type and the server name followed by a
        // period.
        return String.Format(ResourceStrings3.GetLocalizedText01(), this.GetSnapshotObjectType(), this.ServerName + ".");
    }

    #endregion

    protected virtual string GetLogContext()
    {
        return "SnapshotObject collect " + "Server: " + this.ServerName + " SnapshotType: " + this.GetSnapshotObjectType() + ResourceStrings2.GetString(-49782354);
    }
}
