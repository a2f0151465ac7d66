/// <summary>
/// Builds MessageLog conditions from retention rules through a LogonQueryBuilder backed by the
/// given parameter factory. Schedule filters by session type with the default ordering. It then
/// calls FilterUpdatedBefore for Completed sessions and FilterCreatedBefore for other types. Expire
/// makes the same choice with the After filters. The list overloads chain one such filter per
/// condition in a single builder through ApplyEach. LogonSessionRepository passes the scheduled
/// result to the writer's DeleteQuery.
/// </summary>
internal sealed class RetentionScheduler {
    private IDbParameterFactory parameterFactory;
    public RetentionScheduler(IDbParameterFactory parameterFactory) {
        this.parameterFactory = parameterFactory;
    }
    internal MessageLog Schedule(System.DateTime retentionDate, LogonSessionManagement.Interfaces.LogonSession.SessionType type) {
        LogonQueryBuilder builder = new LogonQueryBuilder(parameterFactory);
        AddScheduleFilter(builder, retentionDate, type);
        return builder.GetQueryBuilder();
    }
    internal MessageLog Schedule(LogonSessionManagement.Retention.RetentionCondition condition) {
        LogonQueryBuilder builder = new LogonQueryBuilder(parameterFactory);
        AddScheduleFilter(builder, condition.RetentionDate, condition.Type);
        return builder.GetQueryBuilder();
    }
    internal MessageLog Schedule(System.Collections.Generic.IEnumerable<LogonSessionManagement.Retention.RetentionCondition> conditions) {
        return ApplyEach(conditions, new System.Action<LogonQueryBuilder, LogonSessionManagement.Retention.RetentionCondition>(RetentionScheduler.AddScheduleFilter));
    }
    internal MessageLog Expire(LogonSessionManagement.Retention.RetentionCondition condition) {
        LogonQueryBuilder builder = new LogonQueryBuilder(parameterFactory);
        AddExpireFilter(builder, condition.RetentionDate, condition.Type);
        return builder.GetQueryBuilder();
    }
    internal MessageLog Expire(System.Collections.Generic.IEnumerable<LogonSessionManagement.Retention.RetentionCondition> conditions) {
        return ApplyEach(conditions, new System.Action<LogonQueryBuilder, LogonSessionManagement.Retention.RetentionCondition>(RetentionScheduler.AddExpireFilter));
    }
    internal MessageLog ApplyEach(System.Collections.Generic.IEnumerable<LogonSessionManagement.Retention.RetentionCondition> conditions, System.Action<LogonQueryBuilder, LogonSessionManagement.Retention.RetentionCondition> addFilter) {
        LogonQueryBuilder builder = new LogonQueryBuilder(parameterFactory);
        // Conditions are enumerated up to three times (Count, First, foreach), so a lazy sequence
        // must yield the same items each time; an empty sequence returns the builder's result with
        // nothing added.
        if (System.Linq.Enumerable.Count<LogonSessionManagement.Retention.RetentionCondition>(conditions) > 0) {
            LogonSessionManagement.Retention.RetentionCondition first = System.Linq.Enumerable.First<LogonSessionManagement.Retention.RetentionCondition>(conditions);
            // Each condition's filter sits between AddDefaultPaging and AddDefaultLimit; three
            // conditions give Paging, F1, Limit, Grouping, Paging, F2, Limit, Grouping, Paging,
            // F3, Limit.
            builder.AddDefaultPaging();
            addFilter.Invoke(builder, first);
            builder.AddDefaultLimit();
            int skipped = 0;
            foreach (LogonSessionManagement.Retention.RetentionCondition condition in conditions) {
                // The first item was already added above, so the loop skips it and only later
                // items get a leading AddDefaultGrouping.
                if (skipped == 0) {
                    skipped++;
                } else {
                    builder.AddDefaultGrouping();
                    builder.AddDefaultPaging();
                    addFilter.Invoke(builder, condition);
                    builder.AddDefaultLimit();
                }
            }
        }
        return builder.GetQueryBuilder();
    }
    private static void AddScheduleFilter(LogonQueryBuilder builder, LogonSessionManagement.Retention.RetentionCondition condition) {
        // Adapter that fits the static filter to ApplyEach's delegate shape.
        AddScheduleFilter(builder, condition.RetentionDate, condition.Type);
    }
    private static void AddScheduleFilter(LogonQueryBuilder builder, System.DateTime retentionDate, LogonSessionManagement.Interfaces.LogonSession.SessionType type) {
        builder.FilterBySessionType(type);
        // Completed sessions go through FilterUpdatedBefore, every other type through
        // FilterCreatedBefore.
        if (type == LogonSessionManagement.Interfaces.LogonSession.SessionType.Completed) {
            builder.AddDefaultOrdering().FilterUpdatedBefore(retentionDate);
            return;
        }
        builder.AddDefaultOrdering().FilterCreatedBefore(retentionDate);
    }
    private static void AddExpireFilter(LogonQueryBuilder builder, LogonSessionManagement.Retention.RetentionCondition condition) {
        AddExpireFilter(builder, condition.RetentionDate, condition.Type);
    }
    private static void AddExpireFilter(LogonQueryBuilder builder, System.DateTime retentionDate, LogonSessionManagement.Interfaces.LogonSession.SessionType type) {
        builder.FilterBySessionType(type);
        // Mirrors AddScheduleFilter with the After filters, selecting the opposite side of the
        // retention date.
        if (type == LogonSessionManagement.Interfaces.LogonSession.SessionType.Completed) {
            builder.AddDefaultOrdering().FilterUpdatedAfter(retentionDate);
            return;
        }
        builder.AddDefaultOrdering().FilterCreatedAfter(retentionDate);
    }
}
