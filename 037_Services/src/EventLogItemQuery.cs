/*
 * Runs a string query against a Windows event log and yields each matching record as an
 * EventLogItem. The base class gets RewriteCriteria to rename one field and a QueryStringBuilder
 * to build the query text. Execute either reads live through the session, or exports matching
 * events to a file, moves it to a temporary path from the file manager and reads from there.
 * Records are read lazily, one per enumeration step. Dispose uses the _isComplete flag to decide
 * whether an unfinished read must be cancelled before the reader, session and temporary file are
 * released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.EventLog;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;

internal sealed class EventLogItemQuery : StringBasedQuery<EventLogItem>
{
    private readonly IFileManager _fileManager;
    private readonly TimeZoneInfo _localTimeZone;
    private readonly EventLogSession _session;
    private readonly LogName _logName;
    private readonly string _logDisplayName;
    private readonly bool _shouldExportLog;

    private EventLogReader _reader;
    private string _temporaryFilePath;
    /// <summary>
    /// Set only when LoadLog has read past the last record. A caller that stops enumerating early
    /// leaves it false.
    /// </summary>
    private bool _isComplete;

    public EventLogItemQuery(
        IFileManager fileManager,
        TimeZoneInfo localTimeZone,
        EventLogSession session,
        LogName logName,
        string logDisplayName,
        bool shouldExportLog)
        : base(RewriteCriteria, new QueryStringBuilder())
    {
        _fileManager = fileManager;
        _localTimeZone = localTimeZone;
        _session = session;
        _logName = logName;
        _logDisplayName = logDisplayName;
        _shouldExportLog = shouldExportLog;
        _isComplete = false;
    }

    public override IEnumerable<EventLogItem> Execute(string query)
    {
        Logger.Debug(StringDecoder.GetString(1751749663) + query);

        if (_shouldExportLog)
        {
            // A new Guid in the export name keeps repeated exports of the same log from colliding.
            var exportedLogPath = string.Format(StringDecoder.GetString(1751749898), _logDisplayName, Guid.NewGuid());

            // Export and move failures are turned into a ServiceException that names the log's
            // display name via Utils, keeping ex as the inner exception.
            try
            {
                _session.ExportLog(_logName.ToString(), PathType.LogName, query, exportedLogPath);
                _temporaryFilePath = _fileManager.GetTempFileName();
                _fileManager.Move(exportedLogPath, _temporaryFilePath);
            }
            catch (Exception ex)
            {
                throw Utils.GetExcpetionWithCorrectMessage<EventLogException, ServiceException>(ErrorMessages.GetResourceString11().AsFormat(ErrorMessages.GetResourceString07(), _logDisplayName), ex);
            }

            // Reader creation goes through Execute, so an error opening the file is reported with
            // the log's display name.
            _reader = Execute(() => new EventLogReader(_temporaryFilePath, PathType.FilePath));
        }
        else
        {
            var eventLog = new EventLogQuery(_logName.ToString(), PathType.LogName, query) { Session = _session };
            _reader = Execute(() => new EventLogReader(eventLog));
        }

        // LoadLog is an iterator, so no event is read until the caller enumerates the result.
        return LoadLog();
    }

    /// <summary>
    /// Replaces one specific field name with another, keeping the value and operator. Any other
    /// criteria is returned unchanged as the same instance.
    /// </summary>
    internal static Criteria RewriteCriteria(Criteria criteria)
    {
        var fieldName = criteria.Field;
        if (fieldName == StringDecoder.GetString(1751750131))
        {
            return new Criteria(StringDecoder.GetString(1751750122), criteria.Value, criteria.Operator);
        }

        return criteria;
    }

    protected override void Dispose(bool disposing)
    {
        if (_reader != null)
        {
            // An enumeration abandoned before the end leaves the reader mid-query, so reading is
            // cancelled first. An EventLogException there is only logged, so disposal carries on.
            if (!_isComplete)
            {
                try
                {
                    _reader.CancelReading();
                }
                catch (EventLogException ex)
                {
                    var errorMessage = string.Format(StringDecoder.GetString(1751750116), ex);
                    Logger.Debug(errorMessage);
                }
            }
            _reader.Dispose();
        }
        // The session passed to the constructor is disposed here, so this query owns it.
        _session.Dispose();
        // This path is set only by the export branch, so a live query has no file to delete.
        if (_temporaryFilePath != null)
        {
            _fileManager.Delete(_temporaryFilePath);
        }
    }

    /// <summary>
    /// Wraps any exception from action into an EventLogException-based error naming this log,
    /// keeping the original as the inner exception.
    /// </summary>
    private T Execute<T>(Func<T> action)
    {
        T result;
        try
        {
            result = action.Invoke();
        }
        catch (Exception ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<EventLogException>(ErrorMessages.GetResourceString11().AsFormat(ErrorMessages.GetResourceString07(), _logDisplayName), ex);
        }

        return result;
    }

    private IEnumerable<EventLogItem> LoadLog()
    {
        EventRecord record;
        // ReadEvent returns null after the last result, which ends the loop. Read errors surface
        // from Execute during enumeration.
        while ((record = Execute(ReadEvent)) != null)
        {
            yield return ParseRecord(record);
        }

        _isComplete = true;
    }

    private EventLogItem ParseRecord(EventRecord record)
    {
        // Property values are flattened to strings, and the creation time is converted from the
        // configured local time zone to UTC.
        var result = new EventLogItem
        {
            Id = record.Id,
            AdditionalProperties = record.Properties.Select(x => x.Value.ToString()).ToArray(),
            TimeCreated = Utils.ConvertTimeToUtc(record.TimeCreated.Value, _localTimeZone),
            ProviderName = record.ProviderName
        };

        return result;
    }

    private EventRecord ReadEvent()
    {
        var record = _reader.ReadEvent();
        return record;
    }
}
