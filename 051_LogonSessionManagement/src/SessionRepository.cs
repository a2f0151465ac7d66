using System;
using System.Collections.Generic;
using System.Linq;
using LogonSessionManagement.Interfaces.LogonSession;

internal sealed partial class SessionRepository : QueryExecutor
{
    /// <summary>
    /// Finds a logon session with passed columns and query params.
    /// </summary>
    /// <param name="executeParams">Columns to select</param>
    /// <param name="queryParams">Query data parameters</param>
    public IUserLogonSession FindSession(string[] executeParams, SessionQuery queryParams)
    {
        // Returns null when no row matches; otherwise only the first row returned is mapped.
        IDictionary<string, Object> row = CollectionHelpers.FirstItemOrDefault(QueryRows(executeParams, GetQuery(queryParams)));

        return row == null ? null : MapValue(row);
    }

    /// <summary>
    /// Finds logon sessions with passed columns and query params.
    /// </summary>
    /// <param name="executeParams">Columns to select</param>
    /// <param name="queryParams">Query data parameters</param>
    public List<IUserLogonSession> FindSessions(string[] executeParams, SessionQuery queryParams)
    {
        // Materializes every matching row at once; use SearchSessions for large result sets.
        return QueryRows(executeParams, GetQuery(queryParams)).Select(row => MapValue(row)).ToList();
    }

    /// <summary>
    /// Enumerates logon sessions with passed columns and query params page by page.
    /// </summary>
    /// <param name="executeParams">Columns to select</param>
    /// <param name="queryParams">Query data parameters</param>
    public IEnumerable<IUserLogonSession> SearchSessions(string[] executeParams, SessionQuery queryParams)
    {
        // Lazy: nothing is queried until the caller enumerates, and each further page is fetched
        // only as enumeration reaches it.
        return YieldSessions(executeParams, GetQuery(queryParams));
    }

    /// <summary>
    /// Gets query parameters
    /// </summary>
    /// <returns>Query parameters</returns>
    /// <param name="queryParams">Query data from query params</param>
    private MessageLog GetQuery(SessionQuery queryParams)
    {
        // Every filter is applied to the same builder, so the criteria are combined in this order
        // before the date range is added.
        LogonQueryBuilder builder = new LogonQueryBuilder(Executor);
        builder.FilterByUser(queryParams.Computer).AddDefaultOrdering();
        builder.FilterByLogonId(queryParams.LogonID).AddDefaultOrdering();
        builder.FilterBySessionType(queryParams.SessionType).AddDefaultOrdering();
        builder.FilterByDomain(queryParams.UserName).AddDefaultOrdering();
        builder.FilterBySid(queryParams.UserDomain).AddDefaultOrdering();
        builder.ApplyCriteria(queryParams.GetDateRange());
        return builder.GetQueryBuilder();
    }

    /// <summary>
    /// Enumerates logon sessions matching the query.
    /// </summary>
    /// <param name="executeParams">Columns to select</param>
    /// <param name="query">Query data parameters</param>
    /// <returns>Logon sessions.</returns>
    internal IEnumerable<IUserLogonSession> YieldSessions(string[] executeParams, MessageLog query)
    {
        foreach (IDictionary<string, object> row in YieldRecords(executeParams, query))
            yield return MapValue(row);
    }

    /// <summary>
    /// Queries the records in pages ordered by record id.
    /// </summary>
    /// <param name="executeParams">Columns to select</param>
    /// <param name="query">Query data parameters</param>
    /// <returns>Recordset.</returns>
    internal IEnumerable<IDictionary<string, object>> YieldRecords(string[] executeParams, MessageLog query)
    {
        // Keyset paging: each page starts after the highest record id already yielded, so rows are
        // never skipped or repeated as long as results stay ordered by record id.
        long callableMaxIdx = 0;
        int readedCount = 0;
        do
        {
            readedCount = 0;
            // Page size is 50000; the last record id seen and the query text are formatted into
            // the command on every page.
            string cmdText = string.Format(StringTable.Get(342291300), string.Join(StringTable.Get(342293614), executeParams), StringTable.Get(342291333), callableMaxIdx, query.BuildLogText(), 50000);
            var objects = Executor.StreamDictionaries(Connection, cmdText, query.GetParameters());
            foreach (var obj in objects)
            {
                readedCount++;
                // Every row must carry the record id column, or the next page cannot start after
                // it; executeParams must include it.
                callableMaxIdx = Convert.ToInt64(obj[SessionKeys.RecordIdKey]);
                yield return obj;
            }
        } while (readedCount >= 50000);
    }

    /// <summary>
    /// Save the user logon session info.
    /// </summary>
    /// <param name="userLogonSession">User logon session info that must be preserved</param>
    internal void SaveSession(IUserLogonSession userLogonSession)
    {
        IDictionary<string, Object> data = GetSessionData(userLogonSession);
        // The whole session is written as one row of column values built by GetSessionData.
        UpdateRows(data);
    }

    /// <summary>
    /// Save the user logon session state by its id.
    /// </summary>
    /// <param name="id">Record id</param>
    /// <param name="state">User logon session info that must be preserved</param>
    internal void SetSessionId(int id, IDictionary<string, Object> state)
    {
        // Updates only the row whose record id equals id, with the columns given in state.
        UpdateByColumn(SessionKeys.RecordIdKey, id, state);
    }

    /// <summary>
    /// Counts the records matching the query.
    /// </summary>
    /// <param name="parameters">Query parameters</param>     
    internal long CountRecords(MessageLog parameters)
    {
        string cmdText = DbHelper.BuildSelectQuery(new string[] { StringTable.Get(342291004) }, StringTable.Get(342291333), parameters);
        long maxId;
        // A null scalar throws on ToString; a value that does not parse leaves the result at 0.
        long.TryParse(Executor.ExecuteScalar(Connection, cmdText, parameters.GetParameters()).ToString(), out maxId);
        return maxId;
    }

    /// <summary>
    /// Counts all records.
    /// </summary>
    internal long CountAllRecords()
    {

        // A fresh MessageLog carries no criteria, so every record is counted.
        long id = CountRecords(new MessageLog(Executor));
            
        return id;
    }

    /// <summary>
    /// Deletes users logon sessions.
    /// </summary>
    /// <param name="time">The log time</param>
    /// <param name="type">Session type</param>
    internal bool DeleteSessions(DateTime time, SessionType type)
    {
        RetentionScheduler builder = new RetentionScheduler(Executor);

        // Undefined is rejected before any query is built, and false reports that nothing was
        // deleted.
        if (type == SessionType.Undefined)
            return false;

        MessageLog parameters = builder.Schedule(time, type);

        // Deletes every row that matches the schedule built from time and type.
        DeleteRows(parameters);

        return true;
    }

    /// <summary>
    /// Deletes users logon sessions matching the query.
    /// </summary>
    /// <param name="parameters">Query parameters</param>
    internal void DeleteQuery(MessageLog parameters)
    {
        DeleteRows(parameters);
    }

    /// <summary>
    /// Builds the row data of the user logon session.
    /// </summary>
    /// <param name="userLogonSession">User logon session info</param>
    /// <returns>Row data.</returns>
    private static IDictionary<string, Object> GetSessionData(IUserLogonSession userLogonSession)
    {
        // LogonInfo and UserInfo are dereferenced without checks, so both must be set on the
        // session.
        IDictionary<string, Object> data = new Dictionary<string, object>
                                           {
                                               {SessionKeys.ComputerKey, userLogonSession.Computer},
                                               {SessionKeys.LogonIdKey, userLogonSession.LogonInfo.LogonID},
                                               {SessionKeys.LogonEventIdKey, userLogonSession.LogonEventID},
                                               {SessionKeys.SidKey, userLogonSession.UserInfo.SID},
                                               {SessionKeys.UserAccountKey, userLogonSession.UserInfo.UserAccount},
                                               {SessionKeys.UserDomainKey, userLogonSession.UserInfo.UserDomain}
                                           };

        // Without a network source the address and MAC columns are left out of the row.
        if (userLogonSession.From != null)
        {
            data[SessionKeys.FromAddressKey] = userLogonSession.From.FromAddress;
            data[SessionKeys.MacKey] = userLogonSession.From.MAC;
        }

        // Start and end dates are always written, even when null, so a save can clear them.
        data[SessionKeys.SessionStartDateKey] = userLogonSession.SessionStartDate;
        data[SessionKeys.SessionEndDateKey] = userLogonSession.SessionEndDate;

        return data;
    }

    /// <summary>
    /// Parses a value from the recordset row.
    /// </summary>
    /// <param name="obj">Recordset row</param>
    /// <param name="key">Parse key</param>
    /// <param name="defaultValue">Value returned when the key is missing or empty</param>
    /// <returns>Converted value</returns>
    private static T ParseValue<T>(IDictionary<string, object> obj, string key, T defaultValue)
    {
        if (!obj.ContainsKey(key))
            return defaultValue;

        object value = obj[key];
        // Both null and DBNull fall back to the default, so a missing column and an SQL NULL are
        // treated alike.
        if (value == null || value == DBNull.Value)
            return defaultValue;

        Type type = typeof(T);
        Type underlyingType = Nullable.GetUnderlyingType(type);
        // Convert.ChangeType cannot target Nullable<T>, so the conversion goes to the underlying
        // type, e.g. long? from a stored Int64 becomes long first.
        if (underlyingType != null)
            return (T)Convert.ChangeType(obj[key], underlyingType);

        return (T)Convert.ChangeType(obj[key], type);
    }

    /// <summary>
    /// Parses session state as SessionType
    /// </summary>
    /// <param name="obj">Collection</param>
    /// <param name="key">Parse key</param>
    /// <returns>Formatted session type</returns>
    private static SessionType ParseSessionState(IDictionary<string, object> obj, string key)
    {
        // A missing key or an empty value gives Undefined; any other text must parse as an int or
        // this throws.
        return !obj.ContainsKey(key) || string.IsNullOrEmpty(obj[key].ToString())
            ? SessionType.Undefined
            : (SessionType)(int.Parse(obj[key].ToString()));
    }

    /// <summary>
    /// Column names shared by reads and writes; changing one affects both sides.
    /// </summary>
    internal static class SessionKeys
    {
        public static string RecordIdKey = StringTable.Get(342291350);
        public static string SessionStartDateKey = StringTable.Get(342291429);
        public static string SessionEndDateKey = StringTable.Get(342291444);
        public static string LogonIdKey = StringTable.Get(342292704);
        public static string LogonEventIdKey = StringTable.Get(342291397);
        public static string UserAccountKey = StringTable.Get(342292721);
        public static string UserDomainKey = StringTable.Get(342292673);
        public static string SidKey = StringTable.Get(342294319);
        public static string ComputerKey = StringTable.Get(342294309);
        public static string FromAddressKey = StringTable.Get(342294326);
        public static string MacKey = StringTable.Get(342294275);
        public static string SessionStateKey = StringTable.Get(342291408);
    }
}
