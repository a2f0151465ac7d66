/*
 * Reads one gzip-compressed event log file line by line, parses each line into a record and tests
 * it against every enabled rule of the task. Repository-and-database rules copy matching lines
 * into a ".txt" file and an ".imp" file. Alert rules collect matching records per rule, and those
 * records are mailed in batches once reading ends. After reading, the source file is replaced by a
 * packed copy of the ".txt" file, the ".imp" file goes to DeleteFiles when database import ran,
 * and the counts are saved as statistics. The constructor must run first, because it parses the
 * event file name into sourceName and the record times that filter matching and logging rely on.
 */
using LogonSessionManagement.Events;
using ELMLib;
using ELMLib.Helpers;
using EventManager;
using PrivaLio;
using RepositoryLib;
using sessioninterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;

internal sealed class EventImporter
{
    /// <summary>
    /// Full path of the compressed input; the ".txt", ".imp" and ".new" working file names are all
    /// built from it.
    /// </summary>
    private readonly string filePath;
    /// <summary>
    /// Set from the rule name argument, not from sLog; used as the key into the saved alert times
    /// and into the statistics file.
    /// </summary>
    private readonly string logName;
    /// <summary>
    /// Filled by ParseEventFileName; MatchesAnyFilter compares it with each filter's EventLog, so
    /// it must be set before ImportEvents runs.
    /// </summary>
    private readonly string sourceName;
    private readonly TaskInfo taskInfo;
    /// <summary>
    /// These four values come from the parsed file name; if the parse throws they keep their
    /// default values.
    /// </summary>
    private DateTime firstRecordTime;
    private uint recordVersion;
    private DateTime lastRecordTime;
    private uint recordNumber;
    /// <summary>
    /// Static, so every new instance overwrites the value for all instances; DeleteFiles builds its
    /// target folder from it.
    /// </summary>
    private static string importToDbPath;
    private static bool writeDescriptions;
    /// <summary>
    /// DateTime.MinValue when database import is disabled, so every event then passes the date
    /// check in ImportEvents.
    /// </summary>
    private DateTime historyStartTime;
    private EventManager.OSInfo osInfo;
    private readonly ELMLib.IHealthDataProvider healthDataProvider;
    /// <summary>
    /// Static cache shared by all instances and filled by GetCachedDomainName; an empty value makes
    /// the next call look the domain up again.
    /// </summary>
    private static string cachedDomainName = string.Empty;

    public EventImporter(ELMLib.IHealthDataProvider healthProvider, string sFile, string sLog, TaskInfo newTaskInfo, string sRuleName, EventManager.OSInfo oi)
    {
        taskInfo = newTaskInfo;
        filePath = sFile;
        logName = sRuleName;
        osInfo = oi;
        // GetHistoryStartTime reads taskInfo.Profile, so this call has to stay after taskInfo is
        // assigned.
        historyStartTime = GetHistoryStartTime();

        // IntPtr.Size == 8 tells the registry helper whether the process runs as 64-bit, so it can
        // pick the matching registry view.
        importToDbPath = RegistryHelper.GetImportToDbPath(IntPtr.Size == 8);
        writeDescriptions = (RegistryHelper.GetWriteDescriptionsState(IntPtr.Size == 8, taskInfo.Profile));
        try
        {
            // A false result is turned into an exception, so both failure paths end in the same
            // trace; either way construction goes on and the object is still built.
            bool b = SafeRepository.ParseEventFileName(sLog, logName, out sourceName, out recordNumber, out lastRecordTime, out recordVersion,
                                                       out firstRecordTime);
            if (!b)
            {
                throw new ArgumentException(sRuleName, sLog);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError("Cann't parse file name {0}. Error: {1}",
                             filePath, ex);
        }
        // Assigned after the try block, so the provider is set even when the file name could not
        // be parsed.
        healthDataProvider = healthProvider;
    }

    public string GetSourceName()
    {
        return sourceName;
    }

    public string GetLogName()
    {
        return logName;
    }

    public DateTime GetLastRecordTime()
    {
        return lastRecordTime;
    }

    /// <summary>
    /// Only stored here; ImportEvents does not read lastRecordTime or firstRecordTime.
    /// </summary>
    public void SetLastRecordTime(DateTime newTime)
    {
        lastRecordTime = newTime;
    }

    public DateTime GetFirstRecordTime()
    {
        return firstRecordTime;
    }

    public void SetFirstRecordTime(DateTime newTime)
    {
        firstRecordTime = newTime;
    }

    public void ImportEvents()
    {
        // Holds, per alert rule, the records that matched it. It is filled while reading and sent
        // only after all files are closed.
        Dictionary<Rule, List<EventLogRecord>> dictionary = new Dictionary<Rule, List<EventLogRecord>>();

        string ELMWorkingPath = Path.Combine(ProductInfo.GetProductInfo().ConfigurationStorage, taskInfo.Profile);
        // Saved last alert times, keyed by log name, read from the profile's working folder.
        Dictionary<string, DateTime> LastTimeDictionary = LastTimeAlertKeeper.Load(ELMWorkingPath);

        DateTime lastTime;
        // With no saved time, the current UTC time is used, so on a first run only events newer
        // than this moment can raise alerts.
        if (!LastTimeDictionary.ContainsKey(this.logName))
        {
            lastTime = DateTime.Now.ToUniversalTime();
        }
        else
        {
            lastTime = LastTimeDictionary[this.logName];
        }

        // Returning here happens before any output file is created, so nothing is left behind for
        // a missing input.
        if (!File.Exists(filePath))
        {
            Trace.TraceWarning("AnalyzeFile: file does not exist " + filePath);
            return;
        }

        // The input is decompressed while it is read; nothing is written back to filePath until
        // the finally block below.
        var filestream = new Ellavan.Common.Compression.GZipStream(filePath, Ellavan.Common.Compression.CompressionMode.Decompress, Ellavan.Common.Compression.CompressionLevel.Default);
        var gzipStream = filestream;
        StreamReader sr = new System.IO.StreamReader(gzipStream);

        // The suffix is appended to the full name, for example "log.gz" becomes "log.gz.txt"; this
        // file collects the lines kept for the repository.
        var ILMFilePathWithoutExt = filePath + ".txt";
        var filestreamWithDescription = new StreamWriter(ILMFilePathWithoutExt);

        var filepath = filePath + ".imp";
        // Lines bound for the database; append is false, so an ".imp" file left by an earlier run
        // is overwritten.
        var filestreamImport = new StreamWriter(filepath, false);
        // Database output needs both the registry switch for the profile and the full product
        // version; flag3 gates flag5 and the later DeleteFiles call.
        bool flag3 = RegistryHelper.DatabaseImportingEnabled(IntPtr.Size == 8, taskInfo.Profile) &&
                     ProductInfo.GetProductInfo().IsFullVersion;
        // The extension is stripped before ".new" is added, for example "C:\w\log.gz" gives
        // "C:\w\log.new"; LogEntryCache reads descriptions from this path.
        string text2 = Path.GetFileNameWithoutExtension(filePath) + ".new";
        text2 = Path.Combine(Path.GetDirectoryName(filePath), text2);
        if (this.sourceName == "_GETFILELIST")
        {
            text2 = string.Empty;
        }

        // num counts repository lines, num4 alert matches, num5 database lines, num6 to num8 the
        // lines counted as unmatched, and num9 all lines read.
        int num = 0;
        int num4 = 0;
        int num5 = 0;
        long num6 = 0L;
        long num7 = 0L;
        long num8 = 0L;
        long num9 = 0L;
        try
        {
            bool zero = true;
            bool zero1 = true;
            bool zero2 = true;

            LogEntryCache cache = new LogEntryCache(text2);
            try
            {
                string stringcache;
                while ((stringcache = sr.ReadLine()) != null)
                {
                    num9++;

                    // The OS fields must be in the line before parsing, because the same augmented
                    // line is the one written to the output files.
                    stringcache = this.AppendOsInfo(stringcache);

                    NewEventLogRecord eventLogRecord = NewEventLogRecord.Parse(stringcache);
                    // The cache is keyed by event source and event ID; on a hit, the title with
                    // its "MESSAGETABLE:" prefix removed is used to build the full description.
                    ContainerSpec entry = cache.GetEntry(new KeyValuePair<string, uint>(eventLogRecord.EventSource, eventLogRecord.EventID));
                    if (entry != null)
                    {
                        eventLogRecord.CreateFullDescription(entry.Title.Replace("MESSAGETABLE:", string.Empty));
                    }

                    Tracer.TraceInfo(100u, stringcache);

                    // Every enabled rule is tested for every line, so a line matching two
                    // repository rules is written to the ".txt" file twice and counted twice.
                    foreach (Rule rule in this.taskInfo.RuleCollection)
                    {
                        if (rule.Enabled)
                        {
                            foreach (Filter f in rule.IncludingFilters)
                            {
                                if (f.Enabled)
                                {
                                    // This rewrites the shared filter objects in place on every
                                    // line. After the first pass no "ITRMUSERS" text remains, so
                                    // later passes change nothing.
                                    f.EventLog = f.EventLog.Replace("ITRMUSERS", "_GETFILELIST");
                                }
                            }

                            RuleType type = rule.Type;
                            RuleType ruleType = type;
                            if (ruleType == RuleType.RepositoryAndDatabase)
                            {
                                // flag4 and flag5 are the ORs of SaveToRepository and
                                // SaveToDataBase over all including filters that matched.
                                bool obj = this.MatchesAnyFilter(eventLogRecord, rule.IncludingFilters, out var flag4, out var flag5);
                                if (obj)
                                {
                                    Tracer.TraceInfo(95u, "matching rule " + rule.Name, new object[0]);
                                    // An exclusion removes a target only when a matching excluding
                                    // filter also carries that target's flag. For example, include
                                    // gives repository and database, and exclude matches with only
                                    // the database flag, so the line still goes to the repository
                                    // but not to the database.
                                    bool flag6 = this.MatchesAnyFilter(eventLogRecord, rule.ExcludingFilters, out var val3, out var val4);
                                    flag4 = (flag4 && !(flag6 && val3));
                                    flag5 = (flag5 && flag3 && !(flag6 && val4));
                                    if (flag4)
                                    {
                                        filestreamWithDescription.WriteLine(stringcache);
                                        num++;
                                        zero2 = false;
                                    }

                                    if (flag5)
                                    {
                                        // Database lines must also be newer than the history
                                        // window; with historyStartTime at DateTime.MinValue every
                                        // dated event passes.
                                        bool obj2 = eventLogRecord.evtDate > historyStartTime;
                                        if (obj2)
                                        {
                                            filestreamImport.WriteLine(stringcache);
                                            num5++;
                                            zero = false;
                                        }
                                    }

                                    Tracer.TraceInfo(95u, string.Format("\t\tresult y={0}, p={1}, z={2}",
                                        flag4, flag5, eventLogRecord.evtDate > historyStartTime));
                                }
                            }
                            else if (ruleType == RuleType.Alert)
                            {
                                // The event time is converted to UTC so it compares on the same
                                // basis as lastTime, which is stored or created in UTC.
                                DateTime eventTime = RepositoryLib.Repository.DWORDToTime(eventLogRecord.TimeGenereted).ToUniversalTime();
                                // Because of the && short-circuit, filters are evaluated only for
                                // events newer than lastTime; the save flags b2 and p are not used
                                // for alert rules.
                                bool obj = lastTime < eventTime &&
                                            this.MatchesAnyFilter(eventLogRecord, rule.IncludingFilters, out var b2,
                                                out var p);

                                if (obj)
                                {
                                    Tracer.TraceInfo(95u, "matching rule " + rule.Name, new object[0]);
                                    // The list for a rule is created on its first match, so every
                                    // list in the dictionary holds at least one record.
                                    bool flag7 = !dictionary.ContainsKey(rule);
                                    if (flag7)
                                    {
                                        dictionary.Add(rule, new List<EventLogRecord>());
                                    }

                                    dictionary[rule].Add(eventLogRecord);
                                    num4++;
                                    zero1 = false;
                                }
                                else
                                {
                                    // Reached for events at or before lastTime, and also for newer
                                    // events that no including filter matched.
                                    Tracer.TraceInfo(110u, string.Format(
                                        "alert time = {0}. event time = {1}. event is too old, will be skipped",
                                        lastTime < eventTime, lastTime, eventTime));
                                }
                            }
                            else
                            {
                                Tracer.TraceWarning(0u, "!!unsupported rule type: " + rule.Type.ToString(), new object[0]);
                            }
                        }
                    }

                    // zero2 is set to true only once, before the loop, so num6 counts the lines
                    // read up to the first repository write; num7 and num8 behave the same for the
                    // database and for alerts.
                    bool obj3 = zero2;
                    if (obj3)
                    {
                        num6 += 1L;
                    }

                    bool obj4 = zero;
                    if (obj4)
                    {
                        num7 += 1L;
                    }

                    bool obj5 = zero1;
                    if (obj5)
                    {
                        num8 += 1L;
                    }
                }
            }
            finally
            {
                ((IDisposable)cache).Dispose();
            }
        }
        catch (Exception ex)
        {
            // The failure is first reported to the health data provider as a warning, then
            // rethrown as a generic exception after the finally block runs, so no collected alerts
            // are sent.
            this.healthDataProvider.AppendRecord(ELMLib.EventsHelper.GetCommonWarningEvent(string.Format(ResourceStrings.GetString36(), sourceName, ex.Message), logName));

            Trace.TraceError(string.Format(ResourceStrings.GetString36(), sourceName, ex));
            throw new Exception("Event Log Monitor failed to parse log file. ");
        }
        finally
        {
            // Runs on success and on failure alike; the streams must be closed before the files
            // they wrap can be deleted or packed.
            sr.Close();
            gzipStream.Close();
            filestreamWithDescription.Close();
            filestreamImport.Close();
            // The compressed input is replaced by a packed copy of the ".txt" file, so afterwards
            // filePath holds only the lines kept for the repository.
            File.Delete(filePath);
            CollectEngineLib.IFileCompress fileCompress = new CollectEngineLib.FileCompressClass();
            fileCompress.PackFile(ILMFilePathWithoutExt, filePath);
            File.Delete(ILMFilePathWithoutExt);
        }

        {
            int totalAlerts = 0;
            foreach (KeyValuePair<Rule, List<EventLogRecord>> keyValuePair in dictionary)
            {
                bool flag8 = keyValuePair.Value.Count > 0;
                if (flag8)
                {
                    // Each batch carries its rule together with logName and sourceName; SendAlerts
                    // returns how many alerts it counts as sent.
                    EventLogBatch report = new EventLogBatch(keyValuePair.Key, this.logName, this.sourceName);

                    report.GetRecords().AddRange(keyValuePair.Value);
                    int num10 = this.SendAlerts(report);
                    totalAlerts += num10;
                }
            }

            int num12 = 0;
            try
            {
                // When database output ran and wrote at least one line, num12 is set to -1 to mark
                // that DeleteFiles was called for the ".imp" file.
                if (flag3 && num5 > 0)
                {
                    num12 = -1;
                    DeleteFiles(filepath);
                }
            }
            catch (Exception ex3)
            {
                Trace.TraceError("Error occured during AnalyzeTable call. Inner error ={0}",
                    new object[]
                    {
                    ex3.Message
                    });

                // The original error is only traced; callers see this generic message.
                throw new Exception("Event Log Monitor failed to insert events to database.");
            }
            finally
            {
                // Example: with flag3 false, num12 stays 0 and num5 is set to 0 for the
                // statistics; with flag3 true and num5 = 7, num12 is -1 and num5 stays 7, while
                // the trace below prints -1 for the database count.
                if (num12 != -1)
                {
                    num5 = num12;
                }

                Trace.TraceInformation(string.Concat(new object[]
                {
                    "Log["
                    + this.sourceName,
                    "] Events, saved in repository = ",
                    num,
                    ", inserted in db = ",
                    num12,
                    ", alerts sent = ",
                    totalAlerts,
                    ", from ",
                    this.GetLogName()
                }));

                Tracer.TraceInfo(1u, string.Format(
                    "Lines not matched: repository = {0}, database = {1}, alerts = {2}, total lines = {3}",
                    new object[] { num6, num7, num8, num9 }));

                try
                {
                    // Counts are added per log name to a profile file with the ".editdesc"
                    // extension; a failure here is only traced and does not stop the cleanup
                    // below.
                    EventsStatistic eventsStatistic = new EventsStatistic(Path.Combine(RegistryHelper.GetELMWorkingDir(), taskInfo.Profile + ".editdesc"));
                    eventsStatistic.AddInfoAboutAlerts(logName, totalAlerts);
                    eventsStatistic.AddInfoAboutDatabase(logName, num5);
                    eventsStatistic.AddInfoAboutRepository(logName, num);
                    eventsStatistic.Save();
                }
                catch (Exception err)
                {
                    System.Diagnostics.Trace.TraceWarning("Error in {0}", err);
                }

                try
                {
                    // File.Delete does not throw for a missing file, so this also works after
                    // DeleteFiles has already moved the "+" file away.
                    File.Delete(filepath);
                    File.Delete(filepath + "+");
                }
                catch (Exception ex4)
                {
                    Trace.TraceError("Failed to delete temporary files. Error: {0}", new object[] { ex4.Message });
                }
            }
        }
    }

    /// <summary>
    /// Inserts OS fields before the first "v3" in the line, or at its end when there is none. For
    /// example, "a v3 b" becomes "a minor:1; major:6; type:…; domain:…; fn:…; v3 b".
    /// </summary>
    private string AppendOsInfo(string sLogLine)
    {
        StringBuilder stringBuilder = new StringBuilder();
        int num = sLogLine.IndexOf("v3");
        bool flag = num == -1;
        if (flag)
        {
            num = sLogLine.Length;
        }

        stringBuilder.Append("minor:" + osInfo.VersionMinor.ToString() + "; ");
        stringBuilder.Append("major:" + osInfo.VersionMajor.ToString() + "; ");
        stringBuilder.Append("type:" + osInfo.Type.ToString() + "; ");
        stringBuilder.Append("domain:" + osInfo.Domain + "; ");
        stringBuilder.Append("fn:" + osInfo.FullName + "; ");
        return sLogLine.Insert(num, stringBuilder.ToString());
    }

    /// <summary>
    /// Gives the oldest event date allowed into the database: now minus HistoryLength days from the
    /// profile's database settings, defaulting to 14, or DateTime.MinValue when database import is
    /// off.
    /// </summary>
    private DateTime GetHistoryStartTime()
    {
        DateTime minValue = DateTime.MinValue;
        bool bool_ = RegistryHelper.DatabaseImportingEnabled(IntPtr.Size == 8, taskInfo.Profile);
        if (bool_)
        {
            using (Microsoft.Win32.RegistryKey databaseSettingsRegistryKey =
                RegistryHelper.GetDatabaseSettingsRegistryKey(IntPtr.Size == 8, taskInfo.Profile))
            {
                minValue = DateTime.Now.AddDays(
                    (double)(-Convert.ToInt32(databaseSettingsRegistryKey.GetValue("HistoryLength", 14))));
            }
        }

        return minValue;
    }

    /// <summary>
    /// Packs the ".imp" file and moves it into importToDbPath\Profile\&lt;folder holding the
    /// file&gt;. For example, "C:\w\P1\log.gz.imp" ends up as "...\&lt;Profile&gt;\P1\log.gz".
    /// </summary>
    private void DeleteFiles(string sImpName)
    {
        string text2;

        string text = Path.GetFileName(sImpName);
        string profile = Path.GetFileName(Path.GetDirectoryName(sImpName));

        text2 = importToDbPath + @"\" + taskInfo.Profile + @"\" + profile;
        // The target folder is created on demand; File.Move throws if the target file already
        // exists, and that exception reaches the catch in ImportEvents.
        bool flag = !Directory.Exists(text2);
        if (flag)
        {
            Directory.CreateDirectory(text2);
        }

        bool flag2 = File.Exists(sImpName);
        if (flag2)
        {
            // The packed copy is written next to the source with a "+" suffix; ImportEvents later
            // deletes both names.
            string text3 = sImpName + "+";
            CollectEngineLib.IFileCompress fileCompress = new CollectEngineLib.FileCompressClass();
            fileCompress.PackFile(sImpName, text3);
            File.Move(text3, text2 + @"\" + text.Replace(".imp", ""));
        }

        bool flag3 = File.Exists(sImpName.Replace(".imp+", ".new")) && writeDescriptions;
        if (flag3)
        {
            File.Copy(sImpName.Replace(".imp+", ".new"), text2 + @"\" + text.Replace(".imp+", ".new"));
        }
    }

    /// <summary>
    /// Tests every filter with no early exit, so the two save flags end up as the OR over all
    /// matching filters. A filter applies when its EventLog is "_GETFILELIST" or equals sourceName
    /// ignoring case, but not when both sourceName and EventLog are "_GETFILELIST".
    /// </summary>
    private bool MatchesAnyFilter(NewEventLogRecord record, IEnumerable<Filter> filters, out bool saveToRepository, out bool saveToDatabase)
    {
        Filter filter = default(Filter);
        saveToRepository = false;
        saveToDatabase = false;
        bool flag = false;
        foreach (Filter filter2 in filters)
        {
            filter = filter2;
            if (filter.EventLog == "_GETFILELIST" || sourceName.Equals(filter.EventLog, StringComparison.OrdinalIgnoreCase))
            {
                // Calls Equals on sourceName, so this relies on the constructor having set it.
                if (!(this.sourceName.Equals("_GETFILELIST") && filter.EventLog == "_GETFILELIST"))
                {
                    bool flag2 = this.MatchesFilter(record, filter);
                    if (flag2)
                    {
                        saveToRepository |= filter.SaveToRepository;
                        saveToDatabase |= filter.SaveToDataBase;
                        flag = true;
                    }
                }
            }
        }

        return flag;
    }

    /// <summary>
    /// Runs each check whose flag is set in the filter, in order: event ID, computer, category,
    /// level or type, source, user and insertion strings. The first failing check returns false;
    /// passing them all returns true.
    /// </summary>
    private bool MatchesFilter(NewEventLogRecord record, Filter rule)
    {
        bool flag;
        if (!rule.Enabled)
        {
            flag = false;
        }
        else
        {
            // The event ID check is a list membership test against the filter's IDs.
            bool flag2 = this.IsFlagSet(rule.Flags, FilterFlags.FILTER_USE_EVENT_ID) &&
                         !this.ContainsEventId(record.EventID, rule.EventID);
            if (flag2)
            {
                flag = false;
            }
            else
            {
                bool flag3 = this.IsFlagSet(rule.Flags, FilterFlags.FILTER_USE_COMPUTER);
                if (flag3)
                {
                    // An empty computer pattern rejects the record instead of matching everything.
                    bool flag4 = string.IsNullOrEmpty(rule.Computer);
                    if (flag4)
                    {
                        return false;
                    }

                    bool flag5 = !AD_Utils.IsInWildcards(record.Computer, rule.Computer);
                    if (flag5)
                    {
                        Tracer.TraceInfo(102u, "computer missmatch: \"" + record.Computer +
                                               "\" must be \"" + rule.Computer + "\"",
                            new object[0]);
                        return false;
                    }

                    Tracer.TraceInfo(101u, "computer matches: \"" + record.Computer + "\" = \"" +
                                           rule.Computer + "\"",
                        new object[0]);
                }

                // The category must match exactly; no wildcard is used here.
                bool flag6 = this.IsFlagSet(rule.Flags, FilterFlags.FILTER_USE_CATEGORY) &&
                             record.EventCategory != (ushort)rule.EventCategory;
                if (flag6)
                {
                    flag = false;
                }
                else
                {
                    bool flag7 = this.IsFlagSet(rule.Flags, FilterFlags.FILTER_USE_LEVEL) ||
                                 this.IsFlagSet(rule.Flags, FilterFlags.FILTER_USE_EVENT_TYPE);
                    if (flag7)
                    {
                        // flag8 is true when the record's type has bits outside the filter's
                        // EventType mask, or when the record's type is 0. Only then are the level
                        // and keyword checks below used.
                        bool flag8 = ((ushort)rule.EventType & record.EventType) != record.EventType || record.EventType == 0;
                        if (flag8)
                        {
                            // With the record's level not listed, the record is kept only when the
                            // filter's EventType bit 16 or bit 8 is set and the matching fixed
                            // HKeywords mask is fully present in the record.
                            bool flag9 = !rule.Level.Contains(record.Level.ToString());
                            if (flag9)
                            {
                                bool flag10 = true;
                                bool flag11 = ((int)rule.EventType & 16) == 16;
                                if (flag11)
                                {
                                    bool flag12 = (record.HKeywords & 4503599627370496UL) == 4503599627370496UL;
                                    if (flag12)
                                    {
                                        flag10 = false;
                                    }
                                }

                                bool flag13 = ((int)rule.EventType & 8) == 8;
                                if (flag13)
                                {
                                    bool flag14 = (record.HKeywords & 9007199254740992UL) == 9007199254740992UL;
                                    if (flag14)
                                    {
                                        flag10 = false;
                                    }
                                }
                                bool flag15 = flag10;
                                if (flag15)
                                {
                                    // flag10 is true here, so this returns false.
                                    return !flag10;
                                }
                            }
                            else
                            {
                                // With the level listed, the type derived by GetEventType must be
                                // inside the filter's FullEventType mask.
                                bool flag16 = !this.IsFlagSet(rule.FullEventType, this.GetEventType(record));
                                if (flag16)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    bool flag17 = this.IsFlagSet(rule.Flags, FilterFlags.FILTER_USE_SOURCE);
                    if (flag17)
                    {
                        bool flag18 = string.IsNullOrEmpty(rule.Source);
                        if (flag18)
                        {
                            return false;
                        }

                        bool flag19 = !AD_Utils.IsInWildcards(record.EventSource, rule.Source);
                        if (flag19)
                        {
                            return false;
                        }
                    }

                    bool flag20 = this.IsFlagSet(rule.Flags, FilterFlags.FILTER_USE_USER);
                    if (flag20)
                    {
                        bool flag21 = string.IsNullOrEmpty(rule.User);
                        if (flag21)
                        {
                            return false;
                        }

                        // A "_GETFILELIST" user value turns the user check off while still
                        // passing.
                        bool flag22 = !rule.User.Equals("_GETFILELIST");
                        if (flag22)
                        {
                            // "DOMAIN\name" splits at the backslash and "name@domain" at the at
                            // sign; if both appear, the backslash wins. A result that is not
                            // exactly two parts, as with "a@b@c", rejects the record.
                            bool flag23 = rule.User.Contains("\\") || rule.User.Contains("@");
                            if (flag23)
                            {
                                string[] textArrayDomainNameEventum = null;
                                bool flag24 = rule.User.Contains("\\");
                                if (flag24)
                                {
                                    textArrayDomainNameEventum = rule.User.Split(new char[]
                                    {
                                    '\\'
                                    });
                                }
                                else
                                {
                                    bool flag25 = rule.User.Contains("@");
                                    if (flag25)
                                    {
                                        textArrayDomainNameEventum = rule.User.Split(new char[]
                                        {
                                        '@'
                                        });
                                    }
                                }
                                bool flag26 = textArrayDomainNameEventum == null ||
                                              textArrayDomainNameEventum.Length != 2;
                                if (flag26)
                                {
                                    return false;
                                }
                                string rule_user = (rule.User.Contains("\\")
                                    ? textArrayDomainNameEventum[1]
                                    : textArrayDomainNameEventum[0]);
                                string rule_domain = (rule.User.Contains("\\")
                                    ? textArrayDomainNameEventum[0]
                                    : textArrayDomainNameEventum[1]);

                                // The domain and the name must both match as wildcards.
                                bool flag27 = AD_Utils.IsInWildcards(record.UserDomain, rule_domain);
                                bool flag28 = AD_Utils.IsInWildcards(record.UserName, rule_user);
                                bool flag29 = (!flag28 || !flag27);
                                if (flag29)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                bool flag30 =
                                    !AD_Utils.IsInWildcards(record.UserName, rule.User);
                                if (flag30)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    bool flag31 = this.IsFlagSet(rule.Flags, FilterFlags.FILTER_USE_STRINGS);
                    if (flag31)
                    {
                        // An empty pattern list or a record with no strings rejects the record.
                        bool flag32 = rule.InsertionStrings.Count == 0 || record.Strings.Count == 0;
                        if (flag32)
                        {
                            return false;
                        }

                        foreach (InsertionString insertionString in rule.InsertionStrings)
                        {
                            // Index is 1-based: an index of 3 needs at least 3 record strings and
                            // reads Strings[2].
                            bool flag33 = record.Strings.Count < insertionString.Index;
                            if (flag33)
                            {
                                return false;
                            }

                            bool flag34 = insertionString.String != "_GETFILELIST";
                            if (flag34)
                            {
                                // The cleaned string is written back into the record, so the alert
                                // body later shows it without tabs or line breaks.
                                record.Strings[insertionString.Index - 1] =
                                    this.RemoveControlChars(record.Strings[insertionString.Index - 1]);
                                bool useStringFromRepository = string.IsNullOrEmpty(record.Strings[insertionString.Index - 1])
                                    && string.IsNullOrEmpty(insertionString.String);
                                // An empty record string with an empty pattern accepts the record
                                // at once, skipping any remaining insertion strings and the trace
                                // below.
                                if (useStringFromRepository)
                                {
                                    return true;
                                }

                                bool flag35 = !AD_Utils.IsInWildcards(record.Strings[insertionString.Index - 1],
                                    insertionString.String);
                                if (flag35)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    Tracer.TraceInfo(75u, "!!Filter found: " + rule.Name, new object[0]);
                    flag = true;
                }
            }
        }

        return flag;
    }

    /// <summary>
    /// Maps a record to one EventTypeList value for FullEventType checks. Type 0 falls back to
    /// Level (0 or 4 gives Information, 1 Critical, 2 Error, 3 Warning, 5 Verbose); otherwise 1
    /// gives Error, 2 Warning, 4, 8 or 16 Information, and 3 or any other value None.
    /// </summary>
    private NewEventLogRecord.EventTypeList GetEventType(NewEventLogRecord record)
    {
        NewEventLogRecord.EventTypeList result;
        bool flag = record.EventType == 0;
        if (flag)
        {
            ushort num = record.Level;
            ushort num2 = num;
            switch (num2)
            {
                case 0:
                case 4:
                    result = NewEventLogRecord.EventTypeList.Information;
                    break;

                case 1:
                    result = NewEventLogRecord.EventTypeList.Critical;
                    break;

                case 2:
                    result = NewEventLogRecord.EventTypeList.Error;
                    break;

                case 3:
                    result = NewEventLogRecord.EventTypeList.Warning;
                    break;

                case 5:
                    result = NewEventLogRecord.EventTypeList.Verbose;
                    break;

                default:
                    result = NewEventLogRecord.EventTypeList.None;
                    break;
            }
        }
        else
        {
            ushort num = record.EventType;
            ushort num2 = num;
            switch (num2)
            {
                case 1:
                    result = NewEventLogRecord.EventTypeList.Error;
                    break;

                case 2:
                    result = NewEventLogRecord.EventTypeList.Warning;
                    break;

                case 3:
                    result = NewEventLogRecord.EventTypeList.None;
                    break;

                case 4:
                    result = NewEventLogRecord.EventTypeList.Information;
                    break;

                default:
                    if (num2 != 8)
                    {
                        if (num2 != 16)
                        {
                            result = NewEventLogRecord.EventTypeList.None;
                        }
                        else
                        {
                            result = NewEventLogRecord.EventTypeList.Information;
                        }
                    }
                    else
                    {
                        result = NewEventLogRecord.EventTypeList.Information;
                    }

                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Each int is cast to uint before comparing, so -1 in the list matches event ID 4294967295.
    /// </summary>
    private bool ContainsEventId(uint eventId, List<int> eventIds)
    {
        foreach (int num in eventIds)
        {
            bool flag = (uint)num == eventId;
            if (flag)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops only tab, line feed and carriage return; for example "a\tb\r\n" becomes "ab". Other
    /// control characters stay.
    /// </summary>
    private string RemoveControlChars(string value)
    {
        StringBuilder stringBuilder = new StringBuilder();
        string text = value;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            bool flag = c != '\t' && c != '\n' && c != '\r';
            if (flag)
            {
                stringBuilder.Append(c);
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// True only when every bit of ff is also set in flags; flags 0b0110 with ff 0b0010 gives true,
    /// with ff 0b0011 gives false. An ff of zero always gives true.
    /// </summary>
    private bool IsFlagSet(FilterFlags flags, FilterFlags ff)
    {
        bool result = ff == (ff & flags);
        return result;
    }

    private bool IsFlagSet(NewEventLogRecord.EventTypeList flags, NewEventLogRecord.EventTypeList et)
    {
        bool result = et == (et & flags);
        return result;
    }

    /// <summary>
    /// Renders each record through BuildAlertBody and mails the bodies in groups of
    /// AlertsPerMassage, joined by a separator. The count returned is each RealTimeMailing result
    /// times the number of records in that mail.
    /// </summary>
    private int SendAlerts(EventLogBatch message)
    {
        int num = 0;
        string sError = string.Empty;
        // The domain name is looked up even when an error is reported; the error is only traced,
        // and the possibly empty name is still passed to BuildAlertBody.
        string text = this.GetCachedDomainName(ref sError);
        bool flag = !string.IsNullOrEmpty(sError);
        if (flag)
        {
            Trace.TraceError(sError);
        }

        string to = string.Join(";", message.GetRule().AdminEmails.ToArray());
        bool useDefaultAdmin = message.GetRule().UseDefaultAdmin;
        if (useDefaultAdmin)
        {
            bool flag2 = this.taskInfo.SmtpSettings.Emails != null && this.taskInfo.SmtpSettings.Emails.Count > 0;
            if (flag2)
            {
                // This replaces the rule's own AdminEmails list with the task defaults, so the
                // change stays on the rule object after this call.
                message.GetRule().AdminEmails.Clear();
                foreach (object obj in this.taskInfo.SmtpSettings.Emails)
                {
                    message.GetRule().AdminEmails.Add(obj.ToString());
                }

                to = string.Join(";", message.GetRule().AdminEmails.ToArray());
            }
            else
            {
                Trace.TraceError("Default Admin recipients list are empty");
            }
        }

        bool flag3 = string.IsNullOrEmpty(message.GetRule().CustomTemplate.Body);
        if (flag3)
        {
            // An empty body is replaced on the rule itself, so later batches for the same rule
            // start from the default body.
            message.GetRule().CustomTemplate.Body = ELMLib.CustomAlertTemplate.DefaultBody;
        }

        PrivaLio.ADChangeSecure adchangeSecure = new ADChangeSecure();
        Queue<string> queue = new Queue<string>();
        foreach (object obj2 in message.GetRecords())
        {
            EventLogRecord record = (NewEventLogRecord)obj2;
            queue.Enqueue(this.BuildAlertBody(message, (NewEventLogRecord)record, adchangeSecure, text));
        }

        StringBuilder stringBuilder2 = new StringBuilder(512);
        int num2 = 0;
        while (queue.Count > 0)
        {
            stringBuilder2.Append(queue.Dequeue());
            num2++;
            // An AlertsPerMassage of 0 makes this modulo throw DivideByZeroException.
            bool flag4 = num2 % message.GetRule().AlertsPerMassage == 0;
            if (flag4)
            {
                EventManager.EmailSender emailSender = new EventManager.EmailSender(this.healthDataProvider, this.taskInfo, stringBuilder2.ToString());
                int num3 = emailSender.RealTimeMailing(to, this.BuildSubject(message), this.taskInfo.SmtpUserFrom, Encoding.UTF8);
                // Example: 5 records with AlertsPerMassage 2 give mails of 2, 2 and 1 records; if
                // each RealTimeMailing returns 1, the total is 2 + 2 + 1 = 5.
                num += num3 * message.GetRule().AlertsPerMassage;
                num2 = 0;
                stringBuilder2 = new StringBuilder(512);
            }
            else
            {
                // The separator goes only between entries of the same mail: not after a mail's
                // last entry, and not after the final record.
                bool flag5 = queue.Count > 0;
                if (flag5)
                {
                    stringBuilder2.Append("\n=====\n\n");
                }
            }
        }

        // Sends the leftover partial group; num2 then holds its record count.
        bool flag6 = stringBuilder2.Length != 0;
        if (flag6)
        {
            EventManager.EmailSender emailSender2 = new EventManager.EmailSender(this.healthDataProvider, this.taskInfo, stringBuilder2.ToString());
            int num4 = emailSender2.RealTimeMailing(to, this.BuildSubject(message), this.taskInfo.SmtpUserFrom,
                Encoding.UTF8);
            num += num4 * num2;
        }

        GC.Collect();
        Trace.TraceInformation("!Alert Rule: " + message.GetRule().Name + ". Type: " +
                               message.GetRule().Type.ToString() + ". TO: " + to +
                               ". Alerts Count: " + message.GetRecords().Count.ToString());
        int result = num;
        return result;
    }

    /// <summary>
    /// Replaces %MonitoringRuleName% and %MonitoringPlanName% in the rule's subject; for example
    /// "Alert: %MonitoringRuleName%" with rule "Logons" gives "Alert: Logons".
    /// </summary>
    private string BuildSubject(EventLogBatch batch)
    {
        StringBuilder stringBuilder = new StringBuilder(batch.GetRule().CustomTemplate.Subject);
        stringBuilder.Replace("%" + CustomAlertTemplateAvalibleWords.MonitoringRuleName.ToString() + "%",
            batch.GetRule().Name);
        stringBuilder.Replace("%" + CustomAlertTemplateAvalibleWords.MonitoringPlanName.ToString() + "%",
            Shared_Methods.ConvertEncodedManObjNameToNormal(this.taskInfo.Profile));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Fills the rule's body template for one record; each placeholder is the enum member's name
    /// wrapped in percent signs.
    /// </summary>
    private string BuildAlertBody(EventLogBatch batch, NewEventLogRecord record, ADChangeSecure ADhandler, string domainName)
    {
        StringBuilder stringBuilder = new StringBuilder(batch.GetRule().CustomTemplate.Body);
        string text = record.EventCategory.ToString();
        string entype_str = batch.GetMachineName();
        string eventMachine = record.Computer;
        string eventType = string.Empty;
        string userName = string.Empty;

        NewEventLogRecord.EventTypeList l = (NewEventLogRecord.EventTypeList) record.EventType;
        NewEventLogRecord.EventTypeList l_eventType = l;
        NewEventLogRecord.EventTypeList eventEntryType = l_eventType;
        // The time written is shown in local time using the default DateTime format.
        DateTime dt = RepositoryLib.Repository.DWORDToTime(record.TimeWritten).ToLocalTime();
        switch (eventEntryType)
        {
            case NewEventLogRecord.EventTypeList.Error:
                eventType = "Error";
                break;

            case NewEventLogRecord.EventTypeList.Warning:
                eventType = "Warning";
                break;

            case NewEventLogRecord.EventTypeList.Verbose:
                eventType = "Verbose";
                break;

            case NewEventLogRecord.EventTypeList.Information:
                eventType = "Information";
                break;

            case NewEventLogRecord.EventTypeList.Critical:
                eventType = "Critical";
                break;

            case NewEventLogRecord.EventTypeList.AuditFaulire:
                eventType = "Failure Audit";
                break;

            case NewEventLogRecord.EventTypeList.AuditSuccess:
                eventType = "Success Audit";
                break;
        }

        // A type value with no name above falls back to the record's Level, using the same level
        // mapping as GetEventType.
        bool flag = string.IsNullOrEmpty(eventType);
        if (flag)
        {
            ushort num = record.Level;
            ushort num2 = num;
            switch (num2)
            {
                case 0:
                case 4:
                    eventType = "Information";
                    break;

                case 1:
                    eventType = "Critical";
                    break;

                case 2:
                    eventType = "Error";
                    break;

                case 3:
                    eventType = "Warning";
                    break;

                case 5:
                    eventType = "Verbose";
                    break;
            }
        }

        try
        {
            // Any failure to resolve the SID is swallowed, which leaves userName empty.
            userName = (string.IsNullOrEmpty(record.UserName) ? ADhandler.GetNameBySID(record.Sid, domainName) : record.UserName);
        }
        catch (Exception)
        {
        }

        bool flag2 = string.IsNullOrEmpty(userName);
        if (flag2)
        {
            userName = "Domain";
        }
        else
        {
            bool flag3 = userName == "SYSTEM";
            if (flag3)
            {
                userName = "NT-AUTHORITY\\SYSTEM";
            }
            else
            {
                // A bare name gets the record's domain as prefix, for example "jdoe" with domain
                // "CORP" becomes "CORP\jdoe".
                bool flag4 = !userName.Contains("\\") && !string.IsNullOrEmpty(record.UserDomain);
                if (flag4)
                {
                    userName = record.UserDomain + "\\" + userName;
                }
            }
        }

        // These replacements change the record itself, not only the text built here.
        record.FullDescription = record.FullDescription.Replace("%blank%", "%_blank%");
        record.FullDescription = record.FullDescription.Replace("%percent%", "%_percent%");
        StringBuilder stringBuilder2 = stringBuilder;
        string text2 = "%";
        CustomAlertTemplateAvalibleWords u = CustomAlertTemplateAvalibleWords.MonitoringRuleName;
        stringBuilder2.Replace(text2 + u.ToString() + "%",
            batch.GetRule().Name);
        StringBuilder stringBuilder3 = stringBuilder;
        string text3 = "%";
        u = CustomAlertTemplateAvalibleWords.Computer;
        stringBuilder3.Replace(text3 + u.ToString() + "%",
            eventMachine);
        StringBuilder stringBuilder4 = stringBuilder;
        string text4 = "%";
        u = CustomAlertTemplateAvalibleWords.EventTime;
        stringBuilder4.Replace(text4 + u.ToString() + "%",
            dt.ToString());
        StringBuilder stringBuilder5 = stringBuilder;
        string text5 = "%";
        u = CustomAlertTemplateAvalibleWords.EventCategory;
        stringBuilder5.Replace(text5 + u.ToString() + "%",
            text);
        StringBuilder stringBuilder6 = stringBuilder;
        string text6 = "%";
        u = CustomAlertTemplateAvalibleWords.EventID;
        stringBuilder6.Replace(text6 + u.ToString() + "%",
            record.EventID.ToString());
        StringBuilder stringBuilder7 = stringBuilder;
        string text7 = "%";
        u = CustomAlertTemplateAvalibleWords.MachineName;
        stringBuilder7.Replace(text7 + u.ToString() + "%",
            entype_str);
        StringBuilder stringBuilder8 = stringBuilder;
        string text8 = "%";
        u = CustomAlertTemplateAvalibleWords.EventSource;
        stringBuilder8.Replace(text8 + u.ToString() + "%",
            record.EventSource);
        StringBuilder stringBuilder9 = stringBuilder;
        string text9 = "%";
        u = CustomAlertTemplateAvalibleWords.EventType;
        stringBuilder9.Replace(text9 + u.ToString() + "%",
            eventType);
        StringBuilder stringBuilder10 = stringBuilder;
        string text10 = "%";
        u = CustomAlertTemplateAvalibleWords.UserName;
        stringBuilder10.Replace(text10 + u.ToString() + "%",
            userName);
        // The description is inserted before the GeneratedOn, MonitoringPlanName and insertion
        // string replacements, so matching placeholders inside the description text are replaced
        // as well.
        StringBuilder stringBuilder11 = stringBuilder;
        string text11 = "%";
        u = CustomAlertTemplateAvalibleWords.EventDescription;
        stringBuilder11.Replace(text11 + u.ToString() + "%",
            record.FullDescription);
        StringBuilder stringBuilder12 = stringBuilder;
        string text12 = "%";
        u = CustomAlertTemplateAvalibleWords.GeneratedOn;
        stringBuilder12.Replace(text12 + u.ToString() + "%",
            Funcs.GetServerWhereGeneratedString());
        StringBuilder stringBuilder13 = stringBuilder;
        string text13 = "%";
        u = CustomAlertTemplateAvalibleWords.MonitoringPlanName;
        stringBuilder13.Replace(text13 + u.ToString() + "%",
            Shared_Methods.ConvertEncodedManObjNameToNormal(this.taskInfo.Profile));
        // Placeholders are 1-based and end with a percent sign, so "%insertionstring1%" does not
        // also match "%insertionstring10%".
        for (int i = 1; i <= record.Strings.Count; i++)
        {
            stringBuilder.Replace("%insertionstring" + i.ToString() + "%",
                record.Strings[i - 1]);
        }

        string result = stringBuilder.ToString();
        return result;
    }

    /// <summary>
    /// On a cache miss, looks up the domain for the current user's domain name and stores the
    /// result. A failure leaves the name empty and its message in error, so the next call tries
    /// again.
    /// </summary>
    private string GetCachedDomainName(ref string error)
    {
        bool flag = string.IsNullOrEmpty(cachedDomainName);
        string result;
        if (flag)
        {
            string text = string.Empty;
            string empty = string.Empty;
            try
            {
                AD_Utils.GetDomainParameters(Environment.UserDomainName, ref text, ref empty);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            text.ToLower();
            cachedDomainName = text;
            result = text;
        }
        else
        {
            result = cachedDomainName;
        }

        return result;
    }
}
