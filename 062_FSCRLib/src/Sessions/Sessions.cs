/*
 * Defines the two versions of the stored session record, Version1 and Version2 FscrSession, each
 * holding task info, per-server sessions, start and end times and common errors. Each version
 * upgrades from the one before it through the CanConvertFrom/ConvertFrom pair, so a Version0
 * session reaches Version2 by two conversions in turn. Version2 can also turn itself into a
 * SimpleComputerList and a CRSession, deriving each computer's status and the overall status from
 * error and warning counts. NmcSessionComparer orders Version2 sessions by start time.
 */
using System;
using System.Collections.Generic;



using FSCRLib;
using FSCRLib.ServerSessions;
using FSCRLib.TaskInfo.Version1;
using sessioninterfaces;

namespace FSCRLib.Sessions
{
    namespace FSCRSessions
    {
        /// <summary>
        /// <para>
        /// CRS.NET session class.
        /// </para>
        /// </summary>
        namespace Version1
        {
            [Serializable]
            public class FscrSession : ConfigVersion.IConverter
            {
                private CTaskInfo taskInfo;
                private List<ServerSessions.Version1.ServerSession> serverSessions = new List<FSCRLib.ServerSessions.Version1.ServerSession>();
                /// <summary>
                /// Both times default to the UTC time of construction, so FileName is usable on a
                /// fresh session before StartTime is set.
                /// </summary>
                private DateTime startTime = DateTime.UtcNow;
                private DateTime endTime = DateTime.UtcNow;
                private List<Error> commonErrors = new List<Error>();
                public FscrSession()
                { }

                public List<ServerSessions.Version1.ServerSession> ServerSessions
                { get { return serverSessions; } }

                public DateTime StartTime
                { get { return startTime; } set { startTime = value; } }

                public DateTime EndTime
                { get { return endTime; } set { endTime = value; } }

                /// <summary>
                /// Recomputed from startTime on every read, so assigning StartTime changes the file
                /// name.
                /// </summary>
                public string FileName
                { get { return (FSSnapFunctions.GetSnapshotFileNameWOExt(startTime)+Globals.SessionFileExtension); } }

                public CTaskInfo TaskInfo
                { get { return taskInfo; } set { taskInfo = value; } }

                public List<Error> CommonErrors
                { get { return commonErrors; } }

                /// <summary>
                /// Linear scan with case-insensitive name comparison; with duplicate server names
                /// the first one in list order wins, and null is returned when none match.
                /// </summary>
                public ServerSessions.Version1.ServerSession FindServerSessionByServer(string serverName)
                {
                    foreach (ServerSessions.Version1.ServerSession currentServerSession in serverSessions)
                    {
                        if (String.Equals(currentServerSession.ServerName, serverName, StringComparison.OrdinalIgnoreCase))
                        {
                            return currentServerSession;
                        }
                    }
                    return null;
                }

                #region IConverter Members

                public ICollection<Type> CanConvertFrom()
                {
                    Type[] types = new Type[]
                        {
                            typeof (Version0.FscrSession),
                        };
                    return new List<Type>(types);
                }

                /// <summary>
                /// The converter instance's own state is not used; a new session is built and
                /// returned. The type check is exact, so subclasses of the Version0 session are
                /// rejected too.
                /// </summary>
                public object ConvertFrom(object config)
                {
                    if (config == null)
                        throw new ArgumentNullException("config");
                    if (config.GetType() != typeof(Version0.FscrSession))
                        throw new ArgumentOutOfRangeException(Funcs.Formatter(Globals.EX_FSCR_CONVERTER_UNSUPPORTED_TYPE, new object[] { config.GetType() }));

                    FscrSession session = new FscrSession();
                    Version0.FscrSession fscrSession = (Version0.FscrSession)config;


                    //Task
                    session.CommonErrors.Clear();
                    // Common errors, times and task info are carried over as they are; task info
                    // needs no conversion because both versions use the Version1 CTaskInfo type.
                    session.CommonErrors.AddRange(fscrSession.CommonErrors);
                    session.EndTime = fscrSession.EndTime;
                    session.StartTime = fscrSession.StartTime;
                    session.TaskInfo = fscrSession.TaskInfo;

                    //ServerSessions
                    session.ServerSessions.Clear();
                    // One Version1 server session instance serves as the converter for every old
                    // server session; each converted result is a separate object returned by
                    // ConvertFrom.
                    ServerSessions.Version1.ServerSession ses = new FSCRLib.ServerSessions.Version1.ServerSession();
                    foreach (FSCRLib.ServerSessions.Version0.ServerSession oldSes in fscrSession.ServerSessions)
                    {
                        session.ServerSessions.Add(
                            (ServerSessions.Version1.ServerSession)ses.ConvertFrom(oldSes)
                            );
                    }

                    return session;

                }

                #endregion

            }



        }


        /// <summary>
        /// <para>
        /// Security snapshot session class.
        /// </para>
        /// </summary>
        namespace Version2
        {
            [Serializable]
            public class FscrSession : ConfigVersion.IConverter
            {

                private FSCRLib.TaskInfo.Version2.CTaskInfo taskInfo;
                private System.Collections.ObjectModel.Collection<FSCRLib.ServerSessions.Version2.ServerSession> serverSessions = new System.Collections.ObjectModel.Collection<FSCRLib.ServerSessions.Version2.ServerSession>();
                private DateTime startTime = DateTime.UtcNow;
                private DateTime endTime = DateTime.UtcNow;
                private System.Collections.ObjectModel.Collection<Error> commonErrors = new System.Collections.ObjectModel.Collection<Error>();
                public FscrSession()
                { }

                public System.Collections.ObjectModel.Collection<FSCRLib.ServerSessions.Version2.ServerSession> ServerSessions
                { get { return serverSessions; } }

                public DateTime StartTime
                { get { return startTime; } set { startTime = value; } }

                public DateTime EndTime
                { get { return endTime; } set { endTime = value; } }

                public string FileName
                { get { return (FSSnapFunctions.GetSnapshotFileNameWOExt(startTime) + Globals.SessionFileExtension); } }

                public FSCRLib.TaskInfo.Version2.CTaskInfo TaskInfo
                { get { return taskInfo; } set { taskInfo = value; } }

                public System.Collections.ObjectModel.Collection<Error> CommonErrors
                { get { return commonErrors; } }

                /// <summary>
                /// Joins the errors' location-free text, each followed by Environment.NewLine, e.g.
                /// errors "A" and "B" give "A", newline, "B", newline; an empty collection gives an
                /// empty string.
                /// </summary>
                public static string GetCommonErrorText(System.Collections.Generic.ICollection<FSCRLib.ServerSessions.Error> errList)
                {
                    if (errList == null)
                        throw new ArgumentNullException("errList");
                    string text = string.Empty;
                    foreach (FSCRLib.ServerSessions.Error error in errList)
                    {
                        text = text + error.ToStringWOLocation()+Environment.NewLine;
                    }
                    return text; 
                }

                public FSCRLib.ServerSessions.Version2.ServerSession FindServerSessionByServer(string serverName)
                {
                    foreach (FSCRLib.ServerSessions.Version2.ServerSession currentServerSession in serverSessions)
                    {
                        if (String.Equals(currentServerSession.ServerName, serverName, StringComparison.OrdinalIgnoreCase))
                        {
                            return currentServerSession;
                        }
                    }
                    return null;
                }

                /// <summary>
                /// Creates computer list from current FSCR session for use with SCOM Replay purposes.
                /// </summary>
                public SimpleComputerList GetComputerList()
                {
                    SimpleComputerList cl = new SimpleComputerList();
                    // One Computer is produced per server session, in collection order, carrying
                    // its name, error text and snapshot file name.
                    foreach (FSCRLib.ServerSessions.Version2.ServerSession serverSession in serverSessions)
                    {
                        Computer cmp = new Computer();
                        cmp.Name = serverSession.ServerName;
                        cmp.Description = String.Empty;
                        ICollection<FSCRLib.ServerSessions.Error> errors = serverSession.Errors;
                        cmp.ErrorText = serverSession.GetSessionErrorText(errors);

                        cmp.PathDump = serverSession.FileName;
                        // Severity takes precedence: any Error-level entry makes the computer
                        // Error even with warnings present, e.g. 1 error and 3 warnings gives
                        // Error; only warnings gives Warning; neither gives OK.
                        int eCount = FSCRLib.ServerSessions.Error.GetErrorsWithSeverity(errors, SeverityLevel.Error).Count;
                        int wCount = FSCRLib.ServerSessions.Error.GetErrorsWithSeverity(errors, SeverityLevel.Warning).Count;
                        if (eCount > 0)
                        {
                            cmp.Status = SessionStatus.Error;
                        }
                        else
                        {
                            if (wCount > 0)
                            {
                                cmp.Status = SessionStatus.Warning;
                            }
                            else cmp.Status = SessionStatus.OK;
                        }
                        cl.ComputerList.Add(cmp);
                    }
                    return cl;
                }

                public SimpleComputerList GetComputerList(String repositoryPath, string managedObjectName, EditionType edition)
                {
                    SimpleComputerList cl = GetComputerList();
                    // Same list as the parameterless overload, plus the managed-object data
                    // directory resolved from the repository path, name and edition.
                    cl.PathManagedObject = FSSnapFunctions.GetManagedObjectDataDir(repositoryPath, managedObjectName, edition);
                    return cl;
                }

                /// <summary>
                /// Creates CRSession from current FSCR session. Can be used as result of workflow activity
                /// </summary>
                public CRSession CreateCRSession()
                {
                    CRSession session = new CRSession();
                    session.DateTimeGenerated = this.StartTime;
                    session.Provider = eSessionProvider.eSP_FSCR;
                    session.Description = String.Empty;
                    // The display name uses the start time converted to local time and formatted
                    // as long date and long time strings, so it depends on the machine's time zone
                    // and current culture.
                    session.Name = Funcs.Formatter(Properties.TechnicalResources.FileNameDateAtDate, new object[] { session.DateTimeGenerated.ToLocalTime().ToLongDateString(), session.DateTimeGenerated.ToLocalTime().ToLongTimeString() });
                    SimpleComputerList cl = GetComputerList();
                    session.ProviderInnerObject = cl;
                    if (cl.ComputerList.Count > 0)
                    {
                        // Other is counted with errors, so for the overall status it behaves like
                        // Error.
                        int oks = 0, warnings = 0, errors = 0;
                        foreach (IComputer cmp in cl.ComputerList)
                        {
                            switch (cmp.Status)
                            {
                                case SessionStatus.Error:
                                    errors++;
                                    break;
                                case SessionStatus.Other:
                                    errors++;
                                    break;
                                case SessionStatus.Warning:
                                    warnings++;
                                    break;
                                case SessionStatus.OK:
                                    oks++;
                                    break;
                            }
                        }
                        // Overall status: all OK gives OK, all Error or Other gives Error, any mix
                        // gives Warning; e.g. 2 OK and 1 Error gives Warning, while 3 Error gives
                        // Error.
                        if (oks == cl.ComputerList.Count)
                        {
                            session.Status = SessionStatus.OK;
                        }
                        else
                        {
                            if (errors == cl.ComputerList.Count)
                            {
                                session.Status = SessionStatus.Error;
                            }
                            else session.Status = SessionStatus.Warning;
                        }
                        if (session.Status != SessionStatus.OK)
                            session.ErrorText = Properties.Resources.OneOrMoreErrors;
                    }
                    else 
                    {
                        // A session with no server sessions is an error, since there was nothing
                        // to check.
                        session.Status = SessionStatus.Error;
                        session.ErrorText = Properties.Resources.STR_ERROR_NO_SUITABLE_OBJ_IN_MO;
                    }
                    // Any common error overrides the status derived from the computers, so even a
                    // session whose computers are all OK ends as Error.
                    if (this.CommonErrors.Count > 0)
                    {
                        session.ErrorText = Properties.Resources.OneOrMoreErrors;
                        session.Status = SessionStatus.Error;
                    }
                    return session;
                }

                #region IConverter Members

                public ICollection<Type> CanConvertFrom()
                {
                    Type[] types = new Type[]
                        {
                            typeof (Version1.FscrSession),
                        };
                    return new List<Type>(types);
                }

                /// <summary>
                /// Same upgrade pattern as Version1, but the task info is converted to the Version2
                /// type and each server session gets its own converter instance.
                /// </summary>
                public object ConvertFrom(object config)
                {
                    if (config == null)
                        throw new ArgumentNullException("config");
                    if (config.GetType() != typeof(Version1.FscrSession))
                        throw new ArgumentOutOfRangeException(Funcs.Formatter(Globals.EX_FSCR_CONVERTER_UNSUPPORTED_TYPE, new object[] { config.GetType() }));

                    FscrSession session = new FscrSession();
                    Version1.FscrSession fscrSession = (Version1.FscrSession)config;


                    //Task
                    session.CommonErrors.Clear();
                    foreach (Error err in fscrSession.CommonErrors)
                    {
                        session.CommonErrors.Add(err);
                    }
                    session.EndTime = fscrSession.EndTime;
                    session.StartTime = fscrSession.StartTime;
                    session.TaskInfo = new FSCRLib.TaskInfo.Version2.CTaskInfo();
                    // The fresh CTaskInfo only serves as the converter; the object returned by
                    // ConvertFrom replaces it.
                    session.TaskInfo = (FSCRLib.TaskInfo.Version2.CTaskInfo)session.TaskInfo.ConvertFrom(fscrSession.TaskInfo);
                    
                    //ServerSessions
                    session.ServerSessions.Clear();
                    
                    foreach (FSCRLib.ServerSessions.Version1.ServerSession oldSes in fscrSession.ServerSessions)
                    {
                        FSCRLib.ServerSessions.Version2.ServerSession ses = new FSCRLib.ServerSessions.Version2.ServerSession();
                        session.ServerSessions.Add(
                            (FSCRLib.ServerSessions.Version2.ServerSession)ses.ConvertFrom(oldSes)
                            );
                    }

                    return session;

                }

                #endregion
            }

            /// <summary>
            /// Orders Version2 sessions by ascending StartTime, e.g. a session started at 09:00
            /// sorts before one started at 10:00; equal start times compare as 0.
            /// </summary>
            public class NmcSessionComparer : IComparer<FscrSession>
            {
                #region IComparer<FscrSession> Members

                public int Compare(FscrSession x, FscrSession y)
                {
                    // Null sessions are rejected with ArgumentNullException rather than sorted
                    // first or last, so a list containing null cannot be sorted with this
                    // comparer.
                    if(x == null)
                        throw new ArgumentNullException("x");
                    if(y == null)
                        throw new ArgumentNullException("y");
                    return x.StartTime.CompareTo(y.StartTime);
                }

            #endregion
            }
        }

    }
}
