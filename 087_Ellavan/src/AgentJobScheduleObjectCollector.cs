/*
 * Collects SQL Server Agent job schedules for a server snapshot, turning each row from the command
 * repository's schedule query into a SQLAgentJobsSchedulesDetail and skipping any whose path is on
 * the omit list. EnumerateDetails is a lazy iterator that keeps the command and reader open while
 * the caller enumerates. For each row, the raw frequency columns are turned into text: a short
 * schedule type label, plus a settings sentence from GetSettings. GetSettings is built from
 * Messages format strings and a set of static helpers that format days, ordinals, dates and times.
 * The helpers log any exception with Trace and return an empty string, so a bad value blanks text
 * instead of ending the enumeration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

/// <summary>
/// Gives the base provider its snapshot object type and a lazy sequence of schedule details; the
/// constructor passes every argument through unchanged.
/// </summary>
internal sealed class AgentJobScheduleObjectCollector : TitledDetailProvider
{
    public AgentJobScheduleObjectCollector(string serverName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    #region SQLCollector protected members

    protected override string GetSnapshotObjectType()
    {
        return "SQLA_JOBS_SCHEDULES";
    }

    /// <summary>
    /// As an iterator, no query runs until enumeration starts, and the command and reader are
    /// disposed only when the loop ends or the enumerator is disposed, so callers must finish or
    /// dispose the sequence.
    /// </summary>
    protected override IEnumerable<Detail> EnumerateDetails()
    {
        // The prefix is built once per enumeration; each schedule's path is this prefix followed
        // by its name, and that full path is what the omit list is checked against.
        string agentPath = string.Concat(ServerName, ResourceStrings2.GetString(-49777027));
        using (IDbCommand command = CommandRepository.GetSQLAgentJobsSchedules())
        {
            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    SQLAgentJobsSchedulesDetail aux = new SQLAgentJobsSchedulesDetail();
                    aux.server = ServerName;
                    aux.name = reader["name"].ToString();
                    string path = agentPath + aux.name;

                    // Omission is checked right after the name is read, so omitted rows skip all
                    // other column reads and are never yielded.
                    if (this.IsOmitted(path))
                    {
                        continue;
                    }

                    aux.path = path;
                    aux.schedule_id = reader["schedule_id"].ToString();
                    aux.schedule_uid = reader["schedule_uid"].ToString();
                    // The owner field receives the owner_sid column's text as is, with no lookup.
                    aux.owner_name = reader["owner_sid"].ToString();
                    // The enabled flag comes from comparing the column's string form through
                    // DateConverter.EqualsLiteralText.
                    aux.enabled = DateConverter.EqualsLiteralText(reader["enabled"].ToString());

                    // Only three freq_type values get a specific label; every other value,
                    // including ones GetSettings describes in detail, is labelled "Not
                    // Applicable".
                    string usageType = reader["freq_type"].ToString();
                    if (usageType == ResourceStrings2.GetString(-49784643))
                    {
                        aux.schedule_type = "Start automatically when SQL Server Agent CPU becomes idle";
                    }
                    else if (usageType == ResourceStrings2.GetString(-49777090))
                    {
                        aux.schedule_type = "One time";
                    }
                    else if (usageType == ResourceStrings2.GetString(-49777103))
                    {
                        aux.schedule_type = "Recurring";
                    }
                    else
                    {
                        aux.schedule_type = "Not Applicable";
                    }

                    // GetSettings reads the reader's current row, so it has to run before the next
                    // call to reader.Read().
                    aux.settings = GetSettings(reader);

                    // The raw column objects, not their strings, are handed to
                    // DateConverter.ToDateString, so it sees DBNull directly.
                    aux.date_created =  DateConverter.ToDateString(reader["date_created"]);
                    aux.date_modified = DateConverter.ToDateString(reader["date_modified"]);
                    // The reader stays on this row until the consumer asks for the next item, when
                    // the while loop resumes.
                    yield return aux;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Returns the settings of a job schedule
    /// </summary>
    private static string GetSettings(IDataReader reader)
    {
        string ret = string.Empty;
        // Any exception here, such as a missing column or a failed format, is logged and yields an
        // empty settings string, so one bad row does not stop the enumeration.
        try
        {
            string usageType = reader["freq_type"].ToString();
            // These two frequency values get no settings text at all.
            if (usageType.Equals(ResourceStrings2.GetString(-49777090)) || usageType.Equals(ResourceStrings2.GetString(-49777103)))
            {
                return string.Empty;
            }
            // This frequency value returns early with only a start date and start time, skipping
            // the subday and date-range parts below.
            if (usageType.Equals(ResourceStrings2.GetString(-49784643)))
            {
                return string.Format(Messages.GetMessage22(),
                    GetIsoFormattedShortDate(reader[ResourceStrings2.GetString(-49776994)]),
                    GetFormattedTimeOrDoNotSet(reader[ResourceStrings2.GetString(-49777306)].ToString()));
            }

            ret = string.Empty;
            // For the remaining frequency values, a recurrence clause is added first; an unmatched
            // value adds nothing here, but the subday and date-range parts are still appended.
            if (usageType == ResourceStrings2.GetString(-49777330))
            {
                ret += string.Format(Messages.GetMessage19(), reader["freq_interval"].ToString());
            }
            else if (usageType == ResourceStrings2.GetString(-49777338))
            {
                // Here freq_interval is read as a bitmask and GetWeekDays turns it into day names;
                // the other argument is the recurrence count column.
                ret += string.Format(Messages.GetMessage23(),
                    reader[ResourceStrings2.GetString(-49777356)].ToString(),
                    GetWeekDays(reader["freq_interval"].ToString()));
            }
            else if (usageType == ResourceStrings2.GetString(-49777314))
            {
                ret += string.Format(Messages.GetMessage20(),
                    reader[ResourceStrings2.GetString(-49777356)].ToString(),
                    reader["freq_interval"].ToString());
            }
            else if (usageType == ResourceStrings2.GetString(-49777327))
            {
                // Here the ordinal comes from GetRelativeInterval on one column and the day from
                // GetRelativeDay on freq_interval; an unknown value in either gives an empty slot
                // in the message.
                ret += string.Format(Messages.GetMessage21(),
                    GetRelativeInterval(reader[ResourceStrings2.GetString(-49777381)].ToString()),
                    GetRelativeDay(reader["freq_interval"].ToString()),
                    reader[ResourceStrings2.GetString(-49777356)].ToString());
            }

            // The unit stays empty when the subday type matches the first value (which appends a
            // single start time instead) or matches none, and then the interval clause is skipped.
            string unit = string.Empty;
            string subdayType = reader[ResourceStrings2.GetString(-49777154)].ToString();
            if (subdayType == ResourceStrings2.GetString(-49784643))
            {
                ret += string.Format(Messages.GetMessage09(),
                    GetFormattedTimeOrDoNotSet(reader[ResourceStrings2.GetString(-49777306)].ToString()));
            }
            else if (subdayType == ResourceStrings2.GetString(-49804529))
            {
                unit = Messages.GetMessage18();
            }
            else if (subdayType == ResourceStrings2.GetString(-49777330))
            {
                unit = Messages.GetMessage14();
            }
            else if (subdayType == ResourceStrings2.GetString(-49777338))
            {
                unit = Messages.GetMessage08();
            }

            if (!string.IsNullOrEmpty(unit))
            {
                // The interval clause takes, in order, the interval count, the unit text, the
                // formatted start time and the formatted end value.
                ret += string.Format(Messages.GetMessage10(),
                    reader[ResourceStrings2.GetString(-49777209)].ToString(),
                    unit,
                    GetFormattedTimeOrDoNotSet(reader[ResourceStrings2.GetString(-49777306)].ToString()),
                    GetIsoFormattedDateTime(reader[ResourceStrings2.GetString(-49777240)].ToString()));
            }

            string startDate = GetIsoFormattedShortDate(reader[ResourceStrings2.GetString(-49776994)]);
            // An end date equal to the sentinel string, or one that fails to parse, gives an empty
            // string, which selects the open-ended message GetMessage11 over the start-to-end
            // message GetMessage12.
            string endDate = GetIsoFormattedDateOrSetEmpty(reader[ResourceStrings2.GetString(-49777226)].ToString());
            ret += string.IsNullOrEmpty(endDate)
                ? string.Format(Messages.GetMessage11(), startDate)
                : string.Format(Messages.GetMessage12(), startDate, endDate);
            return ret;
        }
        catch (Exception e)
        {
            Trace.TraceWarning("GetSettings(): " + e.ToString());
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the relative interval of a monthly schedule
    /// </summary>
    private static string GetRelativeInterval(string value)
    {
        // An unmatched value returns an empty string rather than failing, so callers get a blank
        // ordinal.
        string ret = string.Empty;
        if (value == ResourceStrings2.GetString(-49784643))
        {
            ret = Messages.GetMessage05();
        }
        else if (value == ResourceStrings2.GetString(-49804529))
        {
            ret = Messages.GetMessage17();
        }
        else if (value == ResourceStrings2.GetString(-49777330))
        {
            ret = Messages.GetMessage33();
        }
        else if (value == ResourceStrings2.GetString(-49777338))
        {
            ret = Messages.GetMessage06();
        }
        else if (value == ResourceStrings2.GetString(-49777314))
        {
            ret = Messages.GetMessage13();
        }
        return ret;
    }

    /// <summary>
    /// Returns the day of a monthly relative schedule
    /// </summary>
    private static string GetRelativeDay(string value)
    {
        // Each match is tested in turn and the first one wins; a value matching none returns an
        // empty string.
        string ret = string.Empty;
        if (value == ResourceStrings2.GetString(-49784643))
        {
            ret = Messages.GetMessage32();
        }
        else if (value == ResourceStrings2.GetString(-49804529))
        {
            ret = Messages.GetMessage15();
        }
        else if (value == ResourceStrings2.GetString(-49777537))
        {
            ret = Messages.GetMessage35();
        }
        else if (value == ResourceStrings2.GetString(-49777330))
        {
            ret = Messages.GetMessage36();
        }
        else if (value == ResourceStrings2.GetString(-49777545))
        {
            ret = Messages.GetMessage34();
        }
        else if (value == ResourceStrings2.GetString(-49777585))
        {
            ret = Messages.GetMessage07();
        }
        else if (value == ResourceStrings2.GetString(-49777593))
        {
            ret = Messages.GetMessage16();
        }
        else if (value == ResourceStrings2.GetString(-49777338))
        {
            ret = Messages.GetMessage01();
        }
        else if (value == ResourceStrings2.GetString(-49804313))
        {
            ret = Messages.LocalizedText37();
        }
        else if (value == ResourceStrings2.GetString(-49777569))
        {
            ret = Messages.LocalizedText38();
        }
        return ret;
    }

    /// <summary>
    /// Returns the week days of a weekly schedule
    /// </summary>
    private static string GetWeekDays(string value)
    {
        string ret = string.Empty;
        try
        {
            int interval;
            // A value that is not an integer leaves the result empty without throwing.
            if (int.TryParse(value, out interval))
            {
                // Each of the seven low bits appends one resource string, and bits above 64 are
                // ignored; for example a value of "5" sets bits 1 and 4, so the pieces for those
                // two bits are appended in that order.
                if ((interval & 1) != 0)
                {
                    ret += ResourceStrings2.GetString(-49777578);
                }
                if ((interval & 2) != 0)
                {
                    ret += ResourceStrings2.GetString(-49777625);
                }
                if ((interval & 4) != 0)
                {
                    ret += ResourceStrings2.GetString(-49777612);
                }
                if ((interval & 8) != 0)
                {
                    ret += ResourceStrings2.GetString(-49777660);
                }
                if ((interval & 16) != 0)
                {
                    ret += ResourceStrings2.GetString(-49777642);
                }
                if ((interval & 32) != 0)
                {
                    ret += ResourceStrings2.GetString(-49777439);
                }
                if ((interval & 64) != 0)
                {
                    ret += ResourceStrings2.GetString(-49777418);
                }
                // The final character of the joined pieces is dropped, and only when at least one
                // piece was appended, so an empty result is never shortened.
                if (!string.IsNullOrEmpty(ret))
                {
                    ret = ret.Remove(ret.Length - 1);
                }
            }
        }
        catch (Exception e)
        {
            Trace.TraceWarning(ResourceStrings2.GetString(-49777471) + e.ToString());
        }
        return ret;
    }

    /// <summary>
    /// Returns the creation date of a schedule. 
    /// If null or DBNull is passed as parameter, the current System date is set as the schedule's creation date.
    /// </summary>
    private static string GetIsoFormattedShortDate(object scheduleCreationDate)
    {
        try
        {

            // The input is parsed with one resource format and written out with another, both in
            // the current culture; a parse failure falls to the catch and returns an empty string.
            var dateTime = scheduleCreationDate == null || scheduleCreationDate == DBNull.Value || scheduleCreationDate.ToString().Length == 0 ?
                   DateTime.Now
               :  FormatDate(scheduleCreationDate.ToString(), ResourceStrings2.GetString(-49777488));

            return dateTime.ToString(ResourceStrings2.GetString(-49777480), System.Globalization.CultureInfo.CurrentCulture);
        }

        catch (Exception e)
        {
            Trace.TraceWarning("GetIsoFormattedDate(): " + e.ToString());
        }
        return string.Empty;
    }



    /// <summary>
    /// Returns the formatted date. If the string passed as parameter is considered empty, it returns an empty string
    /// </summary>
    private static string GetIsoFormattedDateOrSetEmpty(string value)
    {
        try
        {
            // The value is compared against a sentinel string before parsing; a null value throws
            // here and is caught, also giving an empty string.
            if (value.Equals(ResourceStrings2.GetString(-49779869)))
            {
                return string.Empty;
            }

            var dateTime = FormatDate(value, ResourceStrings2.GetString(-49777488));
            return dateTime.ToString(ResourceStrings2.GetString(-49777480), System.Globalization.CultureInfo.CurrentCulture);
        }

        catch (Exception e)
        {
            Trace.TraceWarning("GetIsoFormattedDateOrSetEmpty(): " + e.ToString());
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the formatted hour. If the string passed as parameter is considered empty, it does not do any formatting
    /// </summary>
    private static string GetFormattedTimeOrDoNotSet(string value)
    {
        try
        {
            // A five-character value gets the same resource string prefixed that the next check
            // compares against, so the parse sees a longer input.
            if (value.Length == 5)
            {
                value = ResourceStrings2.GetString(-49800353) + value;
            }

            // A value equal to that string exactly is not parsed itself; a fixed resource string
            // is parsed in its place, so this case still yields formatted text rather than an
            // empty string.
            if (value.Equals(ResourceStrings2.GetString(-49800353)))
            {
                var dateTime = FormatDate(ResourceStrings2.GetString(-49779888), ResourceStrings2.GetString(-49779929));
                return dateTime.ToString(ResourceStrings2.GetString(-49779910), System.Globalization.CultureInfo.CurrentCulture);
            }
            else
            {
                var dateTime = FormatDate(value.ToString(), ResourceStrings2.GetString(-49779929));
                return dateTime.ToString(ResourceStrings2.GetString(-49779910), System.Globalization.CultureInfo.CurrentCulture);
            }
        }
        catch (Exception e)
        {
            Trace.TraceWarning("GetFormattedTimeOrDoNotSet(): " + e.ToString());
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the formatted time. If the string passed as parameter is considered empty it returns an empty string
    /// </summary>
    private static string GetIsoFormattedDateTime(string value)
    {
        try
        {
            // Unlike GetFormattedTimeOrDoNotSet, the same sentinel here means no value, so an
            // empty string is returned.
            if (value.Equals(ResourceStrings2.GetString(-49800353)))
            {
                return string.Empty;
            }

            var dateTime = FormatDate(value.ToString(), ResourceStrings2.GetString(-49779929));
            return dateTime.ToString(ResourceStrings2.GetString(-49779910), System.Globalization.CultureInfo.CurrentCulture);
        }
        catch (Exception e)
        {
            Trace.TraceWarning("GetIsoFormattedDateTime(): " + e.ToString());
        }
        return string.Empty;
    }


    /// <summary>
    /// ParseExact in the current culture with no styles throws FormatException when the text does
    /// not match the format exactly; every caller in this class catches that and returns an empty
    /// string, so the output can vary with the thread's culture.
    /// </summary>
    private static DateTime FormatDate(string date, string dateFormat)
    {
        return DateTime.ParseExact(
                date,
                dateFormat,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Globalization.DateTimeStyles.None);
    }

    #endregion
}
