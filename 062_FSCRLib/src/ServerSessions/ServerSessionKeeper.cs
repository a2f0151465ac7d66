/*
 * Caches session lists per managed object and server for one repository path and edition, loading
 * them through a ServerSessionHelper built from the constructor's upgrade flag and error listener.
 * A cached list is reused until its count differs from the number of session files on disk.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerSessions.Version2;

namespace FSCRLib.ServerSessions
{
    public class ServerSessionKeeper
    {
        /// <summary>
        /// Managed-object keys compare case-insensitively, while the inner dictionaries use the
        /// default comparer, so server names are case-sensitive.
        /// </summary>
        private Dictionary<string,                 // managed object name
                      Dictionary<string,                  // server name
                                 ICollection<ServerSession>>> // session list
            sessions_ = new Dictionary<string, Dictionary<string, ICollection<ServerSession>>>(StringComparer.OrdinalIgnoreCase);

        private ServerSessionHelper helper_ = null;
        private string reposPath_ = null;
        private EditionType edition_;

        public ServerSessionKeeper( string reposPath, EditionType edition, bool upgradeOnRead, IErrorListener iel )
        {
            this.reposPath_ = reposPath;
            this.helper_ = new ServerSessionHelper( upgradeOnRead, iel );
            this.edition_ = edition;
        }

        public string ReposPath
        {
            get { return this.reposPath_; }
        }

        /// <summary>
        /// Session files are listed on every call, which can rebuild and save legacy sessions.
        /// Example: three cached sessions against four files on disk trigger a full reload.
        /// </summary>
        public ICollection<ServerSession> Get( string managedObjectName, string serverName )
        {
            if (!sessions_.ContainsKey( managedObjectName ))
            {
                sessions_[managedObjectName] = new Dictionary<string, ICollection<ServerSession>>();
            }

            var list = new List<string>(helper_.GetServerSessionFiles( reposPath_, managedObjectName, serverName, this.edition_ ));

            if (!sessions_[managedObjectName].ContainsKey( serverName ) ||
                sessions_[managedObjectName][serverName].Count != list.Count)
            {
                sessions_[managedObjectName][serverName] = helper_.GetServerSessions( reposPath_, managedObjectName, serverName, this.edition_ );
            }

            return sessions_[managedObjectName][serverName];
        }

        /// <summary>
        /// Counts session files without loading or caching them; a number of zero always gives
        /// true.
        /// </summary>
        public bool HasSessions( string managedObjectName, string serverName, int number )
        {
            return helper_.GetServerSessionFiles( this.ReposPath, managedObjectName, serverName, this.edition_ ).Count >= number;
        }
    }
}
