/*
 * Locates per-server session directories in a repository and turns their contents into
 * ServerSession lists, filtered by edition and sorted with ServerSessionComparer. Sessions
 * normally come from session files loaded through ServerSessionLoader. When a directory holds
 * none, legacy sessions are rebuilt from snapshot, changes, error and event log files found by
 * date-prefixed names. With upgradeOnRead set, those rebuilt sessions are written back as session
 * files and the directory is listed again. Listing, loading and saving failures are traced and
 * reported to the constructor's error listener instead of thrown, so callers get partial or empty
 * results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Security.Principal;

using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.DataCollectors;
using FSCRLib.ShareAnalysis;
using FSCRLib.Streams.Util;

using RepositoryLib;

namespace FSCRLib.ServerSessions
{
    public class ServerSessionHelper
    {
        /// <summary>
        /// Receives an Error for each file that cannot be listed, loaded or saved; the catch blocks
        /// below call it without a null check, so the constructor needs a non-null listener.
        /// </summary>
        private IErrorListener errors_ = null;
        /// <summary>
        /// Selects the alternate managed-object directory layout used by GetServerDirs and the
        /// instance GetServerSessionDir; it is false until set through Na65Repositary.
        /// </summary>
        private bool na65Repository_ = false;
        /// <summary>
        /// When true, session files are loaded with LoadFromFileAndUpdate and a directory without
        /// session files gets its rebuilt sessions saved to disk. When false, loading is read-only
        /// and rebuilt sessions exist only in memory.
        /// </summary>
        private bool upgradeOnRead_ = true;

        public ServerSessionHelper( bool upgradeOnRead, IErrorListener iel )
        {
            this.upgradeOnRead_ = upgradeOnRead;
            this.errors_ = iel;
        }

        /// <summary>
        /// Version stamped on every session rebuilt from extension files, because those sessions
        /// have no session file to supply one.
        /// </summary>
        public static Version legacyVersion = new Version(1, 0, 0);

        public bool Na65Repositary
        {
            get { return this.na65Repository_; }
            set { this.na65Repository_ = value; }
        }

        /// <summary>
        /// Instance form that takes the directory layout from the Na65Repositary setting.
        /// </summary>
        public string GetServerSessionDir( string reposPath, string managedObjectName, 
            string serverName, EditionType edition )
        {
            return GetServerSessionDir( reposPath, managedObjectName, 
                serverName, edition,
                this.na65Repository_ );
        }
        /// <summary>
        /// The result is the managed object's data directory, in the layout the flag selects, with
        /// the server name appended as one more path segment; nothing is checked on disk.
        /// </summary>
        public static string GetServerSessionDir( string reposPath, string managedObjectName,
            string serverName, EditionType edition, bool na65Repositary )
        {
            string dir = null;

            if (na65Repositary) 
            {
                dir = Funcs.Combine(FSSnapFunctions.GetManagedObjectDataDirNa65(reposPath, managedObjectName, edition),
                    new string[] { serverName });
            }
            else
            {
                dir = Funcs.Combine( FSSnapFunctions.GetManagedObjectDataDir( reposPath, managedObjectName, edition ),
                    new string[] { serverName } );
            }

            return dir;
        }

        /// <summary>
        /// Each subdirectory directly under the managed object's data directory counts as one
        /// server. Full paths are returned, and an empty list when that data directory does not
        /// exist.
        /// </summary>
        public ICollection<string> GetServerDirs( string reposPath, string managedObjectName, EditionType edition )
        {
            var list = new List<String>();

            string managedObjectPath = null;

            if (this.na65Repository_)
            {
                managedObjectPath =
                FSSnapFunctions.GetManagedObjectDataDirNa65( reposPath, managedObjectName, edition );
            }
            else
            {
                managedObjectPath =
                    FSSnapFunctions.GetManagedObjectDataDir( reposPath, managedObjectName, edition );
            }
            if (Directory.Exists( managedObjectPath ))
            {
                list = new List<string>( Directory.GetDirectories( managedObjectPath, "*", SearchOption.TopDirectoryOnly ) );
            }

            return list;
        }
        /// <summary>
        /// Each server directory path is reduced to its last segment, so the result holds server
        /// names in the order Directory.GetDirectories returned them.
        /// </summary>
        public ICollection<string> GetServers( string reposPath, string managedObjectName, EditionType edition )
        {
            List<String> servers = new List<string>();

            foreach (var dir in new List<String>( GetServerDirs( reposPath, managedObjectName, edition ) ))
            {
                var info = new DirectoryInfo( dir );
                servers.Add( info.Name );
            }

            return servers;
        }

        /// <summary>
        /// Returns the first session whose StartTime equals the date under DateTime equality, so a
        /// value one tick apart does not match; null when nothing matches.
        /// </summary>
        public static ServerSession SearchSessionByDate( IEnumerable<ServerSession> sessionList, DateTime date )
        {
            if (sessionList == null)
                throw new ArgumentNullException( "sessionList" );

            foreach (var session in sessionList)
            {
                if (session.StartTime == date)
                    return session;
            }
            return null;
        }

        /// <summary>
        /// Works only when the directory has no session file; otherwise the result is empty. Each
        /// file named like a snapshot of this edition followed by a further suffix yields one
        /// session, dated by parsing its name, and the directory's own name becomes the server
        /// name. Event logs are attached afterwards; a failure there is reported, but the sessions
        /// are still returned.
        /// </summary>
        private ICollection<ServerSession> TryCreateNa65SessionsFromExtensions( string sessionDir, EditionType edition )
        {
            string serverName = null;
            var list = new List<ServerSession>();

            //Check if sessions are already available
            if (Directory.GetFiles( sessionDir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly ).Length == 0)
            {

                // The trailing ".*" selects names that carry an extra suffix after the snapshot
                // extension, not the bare snapshot files.
                var extension = Globals.SnapshotFileExtensionFscr32( edition ) + ".*";
                var files = Directory.GetFiles( sessionDir, "*" + extension, SearchOption.TopDirectoryOnly );

                var dirInfo = new DirectoryInfo( sessionDir );
                serverName = dirInfo.Name;

                foreach (var file in files)
                {
                    DateTime dt = FSSnapFunctions.ParseDateTime( file, extension );
                    list.Add( CreateNa65SessionFromExtensions( dt, serverName, sessionDir, edition ) );
                }
                try
                {
                    // This only attaches event log files to the in-memory sessions; nothing is
                    // written to disk by this call.
                    SaveNa65SessionFromExtensions( list, sessionDir );
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo( "ServerSessionHelper.TryCreateSessionsFromExtensions( {0} ): Failed to save sessions: {1}", sessionDir, e );
                    this.errors_.Add( new Error( SeverityLevel.Error, Funcs.MachineName, Funcs.CurrentCultureFormatter( FSCRLib.Properties.Resources.RepositoryFileReadError,
                        new object[] { Funcs.Combine( sessionDir, new string[] { serverName + Globals.SessionFileExtension } ), e.Message } ) ) );
                }
            }

            return list;
        }


        /// <summary>
        /// All files of one legacy session share the unified date string as a name prefix, so
        /// error, changes and snapshot files are found by that prefix plus their extension. Start
        /// and end time are both set to the parsed date.
        /// </summary>
        private ServerSession CreateNa65SessionFromExtensions( DateTime dateTime, string serverName, string sessionDir, EditionType edition )
        {
            var result = new ServerSession( null, edition, legacyVersion );
            result.Edition = edition;
            result.StartTime = dateTime;
            result.EndTime = dateTime;
            string date = FSSnapFunctions.GetUnifiedDate( dateTime );
            // Each error file is recorded by name. Its text becomes a Warning only if it is not
            // blank after trimming, and an unreadable file is reported without abandoning the
            // session.
            foreach (var errorFile in Directory.GetFiles( sessionDir, date + Globals.SnapshotFileExtensionFscr32( Globals.Edition ) + ".*" ))
            {
                result.ErrorFiles.Add( Path.GetFileName( errorFile ) );
                string text = null;
                try
                {
                    text = File.ReadAllText( errorFile );
                    if (!string.IsNullOrEmpty( Funcs.TrimEmptyChars( text ) ))
                    {
                        result.Errors.Add( new Error( SeverityLevel.Warning, serverName, text, dateTime ) );
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo( "ServerSessionHelper.CreateSessionFromExtensions({0}): Failed to load error file: {1}", errorFile, e );
                    this.errors_.Add( new Error( SeverityLevel.Warning, Funcs.MachineName, Funcs.CurrentCultureFormatter( FSCRLib.Properties.Resources.RepositoryFileReadError,
                        new object[] { errorFile, e } ) ) );
                }
            }

            //Check Changes file
            foreach (var changesFile in Directory.GetFiles( sessionDir, date + Globals.ChangesFileExtension( edition ) ))
            {
                // Only the file name is recorded here; the changes file is not opened.
                var item = new ChangesFile( Path.GetFileName( changesFile ), 0 );
                result.Changes.Add( item );
            }

            //Check snapshot file
            foreach (var snapshotFile in Directory.GetFiles( sessionDir, date + Globals.SnapshotFileExtensionFscr32( Globals.Edition ) ))
            {
                // The snapshot must match the date prefix plus extension exactly, unlike the
                // error-file pattern above, which requires an extra suffix.
                result.FileSystemSnapshots.Add( new FileSystemSnapshotFile( Path.GetFileName( snapshotFile ), 0 ) );
            }

            // The node carries only the server name, which is the directory's name.
            result.Node = new BaseNode();
            result.Node.ServerData.ServerName = serverName;
            // Shares are read from the first snapshot only. Because ServerShares is cleared before
            // the read, a failed read leaves the session with no shares, and the failure is only
            // traced, not reported to the listener.
            if (result.FileSystemSnapshots.Count > 0)
            {
                try
                {
                    result.ServerShares.Clear();
                    foreach (var share in GetSharesFromSnapshot( sessionDir, result.FileSystemSnapshots[0] ))
                    {
                        result.ServerShares.Add( share );
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo( "ServerSessionHelper.CreateSessionFromExtensions( {0} ): Failed to read snapshot file declared in the session: {1}", result.FileSystemSnapshots[0].FileName, e );
                }

            }

            return result;
        }

        /// <summary>
        /// Objects are read in snapshot order, and reading stops at the first object whose type is
        /// not a share. Shares are therefore expected at the start of the snapshot, and a snapshot
        /// that begins with any other object yields an empty collection. The using block disposes
        /// the input on exit, including when an exception is thrown.
        /// </summary>
        private static Collection<ShareInfo> GetSharesFromSnapshot( string dir, FileSystemSnapshotFile file )
        {
            var result = new Collection<ShareInfo>();

            using (var input = new SnapshotReader( dir, file ).CreateInput())
            {
                FSObject fi = null;

                while ((fi = input.Read()) != null)
                {
                    if (fi.ObjectType != FSCRLib.Properties.TechnicalResources.Share)
                        break;

                    var si = new ShareInfo( null );
                    // Server and share names are both split from the object's path.
                    si.ServerName = ShareHelper.GetServerPart( fi.ObjectPath );
                    si.ShareName = ShareHelper.GetSharePart( fi.ObjectPath );
                    try
                    {                        
                        // The share security property is parsed as an SDDL string and stored as
                        // the Base64 text of its binary form. If parsing fails, the share is still
                        // added, only without permissions.
                        var raw = new RawSecurityDescriptor( fi.GetPropValue( FSCRLib.Properties.TechnicalResources.FsoPropertyShareSecurity ) );
                        byte[] bytes = new byte[raw.BinaryLength];
                        raw.GetBinaryForm( bytes, 0 );
                        si.SharePermissionsBinary = Convert.ToBase64String( bytes );
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo( "ServerSessionHelper.GetSharesFromSnapshot( {0} ): Failed to read share permissions: {1}", file.FileName, e );
                    }
                    try
                    {
                        // The user limit is parsed with the invariant culture. A missing or
                        // non-numeric value leaves UserLimit at its default and is only traced.
                        si.UserLimit = int.Parse( fi.GetPropValue( FSCRLib.Properties.TechnicalResources.FsoPropertyShareUserLimit ), CultureInfo.InvariantCulture );
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo( "ServerSessionHelper.GetSharesFromSnapshot( {0} ): Failed to read share user limit: {1}", file.FileName, e );
                    }
                                        
                    result.Add( si );
                }
            }

            return result;
        }

        /// <summary>
        /// Attaches each event log file found in the directory to at most one session. The sessions
        /// are sorted first because the match below depends on ServerSessionComparer order.
        /// </summary>
        private static void SaveNa65SessionFromExtensions( ICollection<ServerSession> sessions, string sessionDir )
        {
            var sortedList = new List<ServerSession>( sessions );
            sortedList.Sort( new ServerSessionComparer() );
            foreach (var eventLogName in Repository.GetEventLogNames( sessionDir ))
            {
                string machineName = null, collectedBy = null; System.UInt32 creationOrder = 0;
                DateTime fromDateTime; System.UInt32 lastSeqId; DateTime toDateTime;

                // The event log's file name encodes machine, collector, creation order and a time
                // range; only machine, collector and the range start are used here.
                Repository.ParseEventFileName(eventLogName, out machineName, out collectedBy,
                    out creationOrder,  out fromDateTime, out lastSeqId, out toDateTime );
                foreach (var session in sortedList)
                {
                    // The log goes to the first session, in comparer order, whose start is at or
                    // after the log's start. Example: if that order is sessions starting 10:00
                    // then 12:00, a log from 11:00 goes to the 12:00 session, one from 09:00 goes
                    // to the 10:00 session, and one from 13:00 goes to none.
                    if (session.StartTime >= fromDateTime)
                    {
                        session.EventLogs.Add(new EventLogFile(Path.GetFileName(eventLogName),
                            machineName, collectedBy, 0));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the sessions not marked closed and returns them in ServerSessionComparer order; an
        /// empty input gives an empty list.
        /// </summary>
        public static ICollection<ServerSession> GetOpenSessions( IEnumerable<ServerSession> sessions )
        {
            if (sessions == null)
                throw new ArgumentNullException( "sessions" );

            var ss = new List<ServerSession>();

            foreach (ServerSession session in sessions)
            {
                if (session.IsClosed)
                    continue;
                ss.Add( session );
            }

            ss.Sort( new ServerSessionComparer() );
            return ss;
        }

        /// <summary>
        /// Gets session dir and returns list of session file names
        /// </summary>
        /// <param name="reposPath"></param>
        /// <param name="managedObjectName"></param>
        /// <param name="serverName"></param>
        /// <param name="edition"></param>
        /// <returns></returns>
        public ICollection<string> GetServerSessionFiles( string reposPath, string managedObjectName, string serverName, EditionType edition )
        {
            // The directory follows the instance layout setting; listing may also rebuild and save
            // legacy sessions, as GetServerSessionFiles below describes.
            string sessionDir = GetServerSessionDir( reposPath, managedObjectName, serverName, edition );
            return GetServerSessionFiles( sessionDir );
        }


        /// <summary>
        /// Gets session dir and returns list of sessions
        /// </summary>
        /// <param name="sessionDir"></param>
        /// <returns></returns>
        public ICollection<ServerSession> GetServerSessions( string reposPath, string managedObjectName, string serverName, EditionType edition )
        {
            // Only sessions of the given edition are returned.
            string sessionDir = GetServerSessionDir( reposPath, managedObjectName, serverName, edition );
            return GetServerSessions( sessionDir, edition );
        }

        private ICollection<ServerSession> GetServerSessions( string sessionDir, EditionType edition )
        {
            return GetServerSessions( sessionDir, new EditionType[] { edition } );
        }

        /// <summary>
        /// A missing directory gives an empty result. Listing may already have rebuilt and saved
        /// legacy sessions. If still no session file is listed, legacy sessions are rebuilt again
        /// in memory and kept when their edition is requested. Each session file is then loaded,
        /// upgraded or read-only according to upgradeOnRead, and kept only for a requested edition.
        /// A file that fails to load is reported and skipped.
        /// </summary>
        private ICollection<ServerSession> GetServerSessions( string sessionDir, ICollection<EditionType> editions )
        {
            var result = new List<ServerSession>();

            if (!Directory.Exists( sessionDir ))
            {
                return result;
            }

            ServerSession session;

            var fileList = new List<string>( GetServerSessionFiles( sessionDir ) );
            // This branch serves read-only mode, where rebuilt sessions are never saved, as well
            // as failed saves and failed listings, because GetServerSessionFiles returns an empty
            // list on error.
            if (fileList.Count == 0)
                foreach (var item in TryCreateNa65SessionsFromExtensions( sessionDir ))
                    if (editions.Contains(item.Edition ))
                        result.Add(item);

            foreach (var sessionFile in fileList)
            {
                try
                {
                    session = null;
                    if (upgradeOnRead_)
                    {
                        session = ServerSessionLoader.LoadFromFileAndUpdate( sessionFile );
                    }
                    else
                    {
                        session = ServerSessionLoader.LoadFromFile( sessionFile );
                    }
                    // A null result from the loader is skipped without any report.
                    if (session != null && editions.Contains( session.Edition ))
                    {
                        result.Add( session );
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo( "ServerSessionHelper.GetServerSesions( {0} ): Failed to load session: {1}", sessionFile, e.Message );
                    this.errors_.Add( new Error( SeverityLevel.Error, Funcs.MachineName, Funcs.CurrentCultureFormatter( FSCRLib.Properties.Resources.RepositoryFileReadError,
                        new object[] { sessionFile, e } ) ) );
                }

            }

            // Rebuilt sessions and loaded sessions are merged and then ordered together.
            result.Sort( new ServerSessionComparer() );
            return result;
        }

        /// <summary>
        /// Gets session dir and returns list of sessions of all editions
        /// </summary>
        /// <param name="sessionDir"></param>
        /// <returns></returns>
        public ICollection<ServerSession> GetServerSessions( string sessionDir )
        {
            // Only FreeEdition and FullEdition sessions are kept.
            return GetServerSessions( sessionDir, new EditionType[] { EditionType.FreeEdition, EditionType.FullEdition } );
        }

        /// <summary>
        /// Gets session dir and returns list of session file names
        /// </summary>
        /// <param name="sessionDir"></param>
        /// <returns></returns>
        private ICollection<string> GetServerSessionFiles( string sessionDir )
        {
            string[] fileList = null;
            List<ServerSession> na65SessionsList = null;
            var sessions = new List<string>();

            // Returns full paths of the session files directly inside the directory. With
            // upgradeOnRead set and no such file present, legacy sessions are rebuilt, written as
            // session files, and the directory is listed again so the new files appear. Any
            // exception, including the one Directory.GetFiles raises for a missing directory, is
            // reported and yields an empty list.
            try
            {
                fileList = Directory.GetFiles( sessionDir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly );
                if (fileList.Length == 0)
                {
                    if (this.upgradeOnRead_)
                    {
                        na65SessionsList = new List<ServerSession>( 
                            TryCreateNa65SessionsFromExtensions( sessionDir ) );
                        // Saving must happen before relisting so the written files are picked up;
                        // a session that fails to save is reported and is simply absent from the
                        // new listing.
                        SaveBrokenSession( sessionDir, na65SessionsList );
                        //once session is fixed search current session file
                        fileList = Directory.GetFiles( sessionDir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly );
                    }
                }

                sessions = new List<string>( fileList );
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo( "IndexSessionProvider.GetSessionIndex( {0} ): Failed to get files: {1}", sessionDir, e );
                this.errors_.Add( new Error( SeverityLevel.Error, Funcs.MachineName, Funcs.CurrentCultureFormatter( FSCRLib.Properties.Resources.RepositoryFileReadError,
                    new object[] { Funcs.Combine( sessionDir, new string[] { "*" + Globals.SessionFileExtension } ), e.Message } ) ) );
            }

            return sessions;
        }

        /// <summary>
        /// FullEdition is rebuilt first, then FreeEdition, each in its own try, so a failure for
        /// one edition still returns the other edition's sessions and reports the failure to the
        /// listener.
        /// </summary>
        private ICollection<ServerSession> TryCreateNa65SessionsFromExtensions( string sessionDir )
        {
            //This code is for old repositories only -- when in session's directory no session file present
            //but at least one snapshot exists. In this case just try to create sessions somehow :)

            var list = new List<ServerSession>();
            try
            {
                list.AddRange( TryCreateNa65SessionsFromExtensions( sessionDir, EditionType.FullEdition ) );
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo( "ServerSessionHelper.GetServerSessionFiles( {0} ): Failed to get full sessions from extensions {1}", sessionDir, e );
                this.errors_.Add( new Error( SeverityLevel.Error, Funcs.MachineName, Funcs.CurrentCultureFormatter( FSCRLib.Properties.Resources.RepositoryFileReadError,
                    new object[] { Funcs.Combine( sessionDir, new string[] { "*" + Globals.SessionFileExtension } ), e.Message } ) ) );
            }
            try
            {
                list.AddRange( TryCreateNa65SessionsFromExtensions( sessionDir, EditionType.FreeEdition ) );
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo( "ServerSessionHelper.GetServerSessionFiles( {0} ): Failed to get free sessions from extensions {1}", sessionDir, e );
                this.errors_.Add( new Error( SeverityLevel.Error, Funcs.MachineName, Funcs.CurrentCultureFormatter( FSCRLib.Properties.Resources.RepositoryFileReadError,
                    new object[] { Funcs.Combine( sessionDir, new string[] { "*" + Globals.SessionFileExtension } ), e.Message } ) ) );
            }
            return list;
        }

        /// <summary>
        /// Writes each rebuilt session to sessionDir under the session's FileName. A failure is
        /// reported for that session, and the remaining sessions are still written.
        /// </summary>
        private void SaveBrokenSession( string sessionDir, ICollection<ServerSession> sessions )
        {
            foreach (var item in sessions)
            {
                var fileName = item.FileName;
                var path = Funcs.Combine( sessionDir, new string[] { fileName } );
                try
                {
                    ServerSessionLoader.SaveToFile( item, path );
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo( "ServerSessionHelper.SaveBrokenSession( {0} ): Failed to save session from session dir {1}: {2}", path, e );
                    this.errors_.Add( new Error( SeverityLevel.Error, Funcs.MachineName, Funcs.CurrentCultureFormatter( FSCRLib.Properties.Resources.RepositoryFileReadError,
                        new object[] { Funcs.Combine( sessionDir, new string[] { item.FileName } ), e.Message } ) ) );
                }
            }
        }

        /// <summary>
        /// Removes session data
        /// </summary>
        /// <param name="sessionDir"></param>
        /// <param name="session"></param>
        public static void RemoveSessionData( string sessionDir, ServerSession session )
        {
            // Deletes the session's snapshot, changes, error and event log files, all relative to
            // sessionDir, and then the session file itself. Each delete has its own empty catch,
            // so a file that cannot be deleted is skipped silently and every other file is still
            // attempted.
            if (session == null)
                throw new ArgumentNullException( "session" );

            foreach (var snap in session.FileSystemSnapshots)
            {
                try
                {
                    string path = Funcs.Combine( sessionDir, new string[] { snap.FileName } );
                    File.Delete( path );
                }
                catch
                {
                }
            }
            foreach (var changFile in session.Changes)
            {
                try
                {
                    File.Delete( Funcs.Combine( sessionDir, new string[] { changFile.FileName } ) );
                }
                catch
                {
                }
            }
            foreach (var errFile in session.ErrorFiles)
            {
                try
                {
                    File.Delete( Funcs.Combine( sessionDir, new string[] { errFile } ) );
                }
                catch
                {
                }
            }
            foreach (var evtFile in session.EventLogs)
            {
                try
                {
                    File.Delete( Funcs.Combine( sessionDir, new string[] { evtFile.FileName } ) );
                }
                catch
                {
                }
            }
            try
            {
                // The session file goes last, after all the data files it lists.
                File.Delete( Funcs.Combine( sessionDir, new string[] { session.FileName } ) );
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes sessions specified
        /// </summary>
        /// <param name="sessionDir"></param>
        /// <param name="sessions"></param>
        public static void RemoveSessionData( string sessionDir, IEnumerable<ServerSession> sessions )
        {
            // Sessions are deleted one at a time in enumeration order. A null element throws
            // ArgumentNullException from the single-session overload, after the earlier sessions
            // are already gone.
            if (sessions == null)
                throw new ArgumentNullException( "sessions" );

            foreach (ServerSession session in sessions)
            {
                RemoveSessionData( sessionDir, session );
            }
        }

        /// <summary>
        /// Searches previous session relative to the specified session in the specified session dir
        /// </summary>
        /// <param name="sessionDir"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public ServerSession GetPreviousSession( string sessionDir, ServerSession session )
        {
            // Re-reads the directory on every call and keeps only sessions of the given session's
            // edition. After sorting with ServerSessionComparer and reversing, it returns the
            // first session that starts strictly earlier, so a session with an equal start time is
            // never returned. Null when no session is earlier.
            if (session == null)
                throw new ArgumentNullException( "session" );

            ICollection<ServerSession> sessions = GetServerSessions( sessionDir, session.Edition );
            var sortedList = new List<ServerSession>( sessions );
            sortedList.Sort( new ServerSessionComparer() );
            sortedList.Reverse();

            foreach (var item in sortedList)
            {
                if (item.StartTime < session.StartTime)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches previous session relative to the specified session in the specified session dir. This session must contain snapshot file
        /// </summary>
        /// <param name="sessionDir"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public ServerSession GetPreviousSessionWithSnapshot( string sessionDir, ServerSession session )
        {
            // Steps back one session at a time until one has at least one snapshot, and returns
            // null when no earlier session remains. Each step reloads the directory through
            // GetPreviousSession, and a null session throws ArgumentNullException on the first
            // step.
            ServerSession result = null;
            ServerSession prevSession = session;
            do
            {
                prevSession = GetPreviousSession( sessionDir, prevSession );
                if (prevSession == null)
                    break;
            }
            while (prevSession.FileSystemSnapshots.Count <= 0);

            result = prevSession;

            return result;
        }

        /// <summary>
        /// Gets the latest session in the specified session dir
        /// </summary>
        /// <param name="sessionDir"></param>
        /// <returns></returns>
        public ServerSession GetLatestSession( string sessionDir )
        {
            // Loads all FreeEdition and FullEdition sessions and returns the last one in
            // ServerSessionComparer order, or null if the directory yields none.
            var list = new List<ServerSession>( GetServerSessions( sessionDir ) );
            if (list.Count > 0)
            {
                list.Sort( new ServerSessionComparer() );
                return list[list.Count - 1];
            }
            return null;
        }
    }
}
