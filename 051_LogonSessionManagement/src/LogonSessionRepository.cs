/// <summary>
/// Session store over one SqliteDatabase: a writer and a reader are built lazily on its connection,
/// and one transaction at a time can be opened and ended on it. Retention deletes set a flag; the
/// next committed transaction then runs ResetStorage on the connection and clears the flag.
/// Disposing releases the database.
/// </summary>
internal sealed class LogonSessionRepository : LogonSessionManagement.Common.DisposableObject, ISessionDatabase {
    public readonly SqliteDatabase Context;
    private string storagePath;
    /// <summary>
    /// Set by retention deletes and cleared only after a commit that ran ResetStorage; a rollback
    /// leaves it set.
    /// </summary>
    private bool retentionApplied;
    private SessionRepository writer;
    private EventStoreContext reader;
    private System.Data.Common.DbTransaction transaction;
    public LogonSessionRepository(string storagePath) {
        this.storagePath = storagePath;
        Context = new SqliteDatabase(storagePath);
    }
    private bool IsRetentionApplied() {
        return retentionApplied;
    }
    private void SetRetentionApplied(bool value) {
        retentionApplied = value;
    }
    public SessionRepository GetWriter() {
        // Created on first use and reused afterwards.
        if (writer == null) {
            writer = new SessionRepository(Context.Factory, Context.GetConnection());
        }
        return writer;
    }
    public EventStoreContext GetReader() {
        if (reader == null) {
            reader = new EventStoreContext(Context.Factory, Context.GetConnection());
        }
        return reader;
    }
    public System.Collections.Generic.IEnumerable<LogonSessionManagement.Interfaces.LogonSession.IUserLogonSession> GetSessions(LogonSessionManagement.Interfaces.LogonSession.SessionQuery query) {
        if (query == null) {
            throw new System.ArgumentNullException(StringTable.lo(342291311));
        }
        // Searches through the writer, requesting one column named by a StringTable key.
        return GetWriter().SearchSessions(new string[]{StringTable.lo(342294474)}, query);
    }
    public void ApplyRetention(System.DateTime retentionDate, LogonSessionManagement.Interfaces.LogonSession.SessionType type) {
        // The flag is raised only when DeleteSessions reports true, whereas the condition-list
        // overload raises it unconditionally.
        if (GetWriter().DeleteSessions(retentionDate, type)) {
            SetRetentionApplied(true);
        }
    }
    public bool IsTransactionOpen() {
        // No transaction, a transaction with no connection, or a connection that is not open all
        // count as not open.
        if (transaction == null || transaction.Connection == null) {
            return false;
        }
        return transaction.Connection.State == System.Data.ConnectionState.Open;
    }
    public void BeginTransaction2() {
        // When a transaction is already open the call does nothing, so transactions never nest.
        if (!IsTransactionOpen()) {
            transaction = Context.GetConnection().BeginTransaction();
        }
    }
    public void EndTransaction(bool commit) {
        if (IsTransactionOpen()) {
            if (commit) {
                transaction.Commit();
            } else {
                transaction.Rollback();
            }
            transaction.Dispose();
            transaction = null;
            // ResetStorage runs after the transaction is disposed, so it executes outside any
            // transaction.
            if (commit) {
                if (IsRetentionApplied()) {
                    Context.Factory.ResetStorage(Context.GetConnection());
                    SetRetentionApplied(false);
                }
            }
        }
    }
    public void ApplyRetention(System.Collections.Generic.IEnumerable<LogonSessionManagement.Retention.RetentionCondition> conditions) {
        RetentionScheduler scheduler = new RetentionScheduler(Context.Factory);
        GetWriter().DeleteQuery(scheduler.Schedule(conditions));
        SetRetentionApplied(true);
    }
    protected override void ReleaseUnManagedResources() {
        if (Context != null) {
            Context.Dispose();
        }
        base.ReleaseUnManagedResources();
    }
}
