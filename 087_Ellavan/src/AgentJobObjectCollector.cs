/*
 * Reads SQL Agent job rows through the command repository and turns each into a SQLAgentJobsDetail
 * for the snapshot. EnumerateDetails builds each job's path from the server name, a
 * resource-string prefix and the job name, and skips any job whose path IsOmitted reports. For
 * each kept job it copies the reader's columns into string fields, then GetScheduleNames runs a
 * second query by job id and formats each schedule row with FormatScheduleName. Details are
 * yielded lazily, so both queries run only as the caller iterates.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class AgentJobObjectCollector : TitledDetailProvider
{
  public AgentJobObjectCollector(string serverName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
      : base(serverName, omitStoreList, commandRepository, cancellationToken)
  {
  }

  protected override string GetSnapshotObjectType() => ResourceStrings2.GetString(-49776714);

  protected override IEnumerable<Detail> EnumerateDetails()
  {
    // The prefix is computed once per enumeration; every job path is this prefix followed by the
    // job name.
    string jobsPath = this.ServerName + ResourceStrings2.GetString(-49778196);
    using (IDbCommand command = this.CommandRepository.GetSQLAgentJobs())
    using (IDataReader dataReader = command.ExecuteReader(CommandBehavior.Default))
    {
      while (dataReader.Read())
      {
        SQLAgentJobsDetail x = new SQLAgentJobsDetail();
        x.server = this.ServerName;
        x.name = dataReader[ResourceStrings2.GetString(-49805617)].ToString();
        string str = jobsPath + x.name;
        // The omission check comes before the other columns are read, so a skipped job costs no
        // schedule query.
        if (this.IsOmitted(str))
          continue;
        x.path = str;
        x.job_id = dataReader[ResourceStrings2.GetString(-49778457)].ToString();
        // The flag is the bool result of passing the column's text to
        // DateConverter.EqualsLiteralText.
        x.enabled = DateConverter.EqualsLiteralText(dataReader[ResourceStrings2.GetString(-49778438)].ToString());
        x.description = dataReader[ResourceStrings2.GetString(-49777731)].ToString();
        x.category_name = dataReader[ResourceStrings2.GetString(-49778488)].ToString();
        x.owner_name = dataReader[ResourceStrings2.GetString(-49778476)].ToString();
        x.notify_level_eventlog = dataReader[ResourceStrings2.GetString(-49778521)].ToString();
        x.notify_level_email = dataReader[ResourceStrings2.GetString(-49778549)].ToString();
        x.notify_level_netsend = dataReader[ResourceStrings2.GetString(-49778542)].ToString();
        x.notify_level_page = dataReader[ResourceStrings2.GetString(-49776777)].ToString();
        x.notify_email_operator = dataReader[ResourceStrings2.GetString(-49776801)].ToString();
        x.notify_netsend_operator = dataReader[ResourceStrings2.GetString(-49776861)].ToString();
        x.notify_page_operator = dataReader[ResourceStrings2.GetString(-49776895)].ToString();
        x.delete_level = dataReader[ResourceStrings2.GetString(-49776662)].ToString();
        // Both date columns pass their raw value to DateConverter.ToDateString instead of calling
        // ToString on it.
        x.create_date_utc = DateConverter.ToDateString(dataReader[ResourceStrings2.GetString(-49776649)]);
        x.modify_date_utc = DateConverter.ToDateString(dataReader[ResourceStrings2.GetString(-49776675)]);
        x.version_number = dataReader[ResourceStrings2.GetString(-49776725)].ToString();
        // This runs one extra query per kept job.
        x.schedules = this.GetScheduleNames(x.job_id);
        yield return x;
      }
    }
  }

  private List<string> GetScheduleNames(string jobId)
  {
    // A job with no schedule rows gets an empty list.
    List<string> stringList = new List<string>();
    using (IDbCommand command = this.CommandRepository.GetSQLAgentSchedulesByJob(jobId))
    using (IDataReader dataReader = command.ExecuteReader(CommandBehavior.Default))
    {
      while (dataReader.Read())
        stringList.Add(this.FormatScheduleName(dataReader));
    }
    return stringList;
  }

  /// <summary>
  /// The result joins a resource prefix, one column, a resource separator and the name column,
  /// which uses the same key as the job name column.
  /// </summary>
  private string FormatScheduleName(IDataReader x) => ResourceStrings2.GetString(-49776757) + x[ResourceStrings2.GetString(-49776739)].ToString() + ResourceStrings2.GetString(-49777041) + x[ResourceStrings2.GetString(-49805617)].ToString();
}
