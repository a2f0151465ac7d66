/*
 * Fluent builder that feeds entries into one MessageLog, handed out by GetQueryBuilder; every
 * method returns the builder so calls chain. Filter methods act only when their argument has a
 * value, and ApplyCriteria adds a fixed series of entries for a date range.
 */
using LogonSessionManagement.Interfaces.LogonSession;
using System;


internal sealed class LogonQueryBuilder
{
	private readonly MessageLog messageLog;

	public LogonQueryBuilder(IDbParameterFactory parameterFactory)
	{
		this.messageLog = new MessageLog(parameterFactory);
	}

	public LogonQueryBuilder AddDefaultOrdering()
	{
		this.messageLog.AddEndEntry();

		return this;
	}

	public LogonQueryBuilder AddDefaultGrouping()
	{
		this.messageLog.AddStartEntry();

		return this;
	}

	public LogonQueryBuilder AddDefaultPaging()
	{
		this.messageLog.AddErrorEntry();

		return this;
	}

	public LogonQueryBuilder AddDefaultLimit()
	{
		this.messageLog.AddSuccessEntry();

		return this;
	}

	public LogonQueryBuilder FilterByUser(string value)
	{
		// Null or empty text adds nothing; a value is formatted against SessionKeys.ComputerKey,
		// using the same StringTable format the logon id, domain and SID filters use.
		if (!string.IsNullOrEmpty(value))
			this.messageLog.AddFormattedEntry(
				StringTable.lo(342293929),
				SessionRepository.SessionKeys.ComputerKey,
				value
			);

		return this;
	}

	public LogonQueryBuilder FilterByLogonId(long? logonId)
	{
		if (logonId.HasValue)
			this.messageLog.AddFormattedEntry(
				StringTable.lo(342293929),
				SessionRepository.SessionKeys.LogonIdKey,
				logonId
			);

		return this;
	}

	public LogonQueryBuilder FilterBySessionType(SessionType? sessionType)
	{
		if (sessionType.HasValue)
		{
			// Undefined and All add nothing, Pending adds a text entry built from
			// SessionEndDateKey, and any other value also adds nothing since there is no default
			// case.
			switch (sessionType.Value)
			{
				case SessionType.Undefined:
				case SessionType.All:
					break;
				case SessionType.Pending:
					this.messageLog.AddTextEntry(string.Format(StringTable.lo(342293942), SessionRepository.SessionKeys.SessionEndDateKey));
					break;
			}
		}

		return this;
	}

	public LogonQueryBuilder FilterByDomain(string value)
	{
		// FilterByDomain formats its value against UserAccountKey, and FilterBySid below formats
		// against UserDomainKey.
		if (!string.IsNullOrEmpty(value))
			this.messageLog.AddFormattedEntry(
				StringTable.lo(342293929),
				SessionRepository.SessionKeys.UserAccountKey,
				value
			);

		return this;
	}

	public LogonQueryBuilder FilterBySid(string value)
	{
		if (!string.IsNullOrEmpty(value))
			this.messageLog.AddFormattedEntry(
				StringTable.lo(342293929),
				SessionRepository.SessionKeys.UserDomainKey,
				value
			);

		return this;
	}

	public LogonQueryBuilder FilterCreatedAfter(DateTime? _datetime)
	{
		// Created filters use SessionStartDateKey and updated filters SessionEndDateKey; the After
		// and Before variants each use their own StringTable format.
		if (_datetime.HasValue)
			this.messageLog.AddFormattedEntry(StringTable.lo(342293890), SessionRepository.SessionKeys.SessionStartDateKey, _datetime);

		return this;
	}

	public LogonQueryBuilder FilterCreatedBefore(DateTime? _datetime)
	{
		if (_datetime.HasValue)
			this.messageLog.AddFormattedEntry(StringTable.lo(342293998), SessionRepository.SessionKeys.SessionStartDateKey, _datetime);

		return this;
	}

	public LogonQueryBuilder FilterUpdatedAfter(DateTime? _datetime)
	{
		if (_datetime.HasValue)
			this.messageLog.AddFormattedEntry(StringTable.lo(342293890), SessionRepository.SessionKeys.SessionEndDateKey, _datetime);

		return this;
	}

	public LogonQueryBuilder FilterUpdatedBefore(DateTime? _datetime)
	{
		if (_datetime.HasValue)
			this.messageLog.AddFormattedEntry(StringTable.lo(342293998), SessionRepository.SessionKeys.SessionEndDateKey, _datetime);

		return this;
	}

	public MessageLog GetQueryBuilder()
	{
		return this.messageLog;
	}

	internal LogonQueryBuilder ApplyCriteria(DateRange range)
	{
		// A null range adds nothing; otherwise seven calls run in this fixed order: two date
		// filters driven by the range's end and start, plus the ordering, paging, pending,
		// grouping and limit entries.
		if (null != range)
		{
			this.FilterCreatedBefore(range.GetEndDate());
			this.AddDefaultOrdering();
			this.AddDefaultPaging();
			this.FilterBySessionType(SessionType.Pending);
			this.AddDefaultGrouping();
			this.FilterUpdatedAfter(range.GetStartDate());
			this.AddDefaultLimit();
		}

		return this;
	}
}
