namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Base of the SQL Server Agent details (jobs, job steps, schedules).
    /// </summary>
    public abstract class SQLAgentDetail : Detail
    {
    }
}
