/*
 * Keeps per-server error sessions, found by a server token, under a folder named after that token
 * inside PersistentDataPath. Errors arrive through ErrorListener, which forwards them to AddError.
 * AddError creates the cached session for the token if needed, appends the error and saves the
 * session file. RotateSession drops the cached session so that a fresh one is created for the next
 * error, and RetainSessions deletes stored sessions older than a given age. Every method locks the
 * same dictionary, and since C# locks are reentrant, the nested calls among them run on one thread
 * without deadlock.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version2;

namespace FSCRLib.Agent.Impl
{
    class AgentStorageManager
    {
        /// <summary>
        /// Holds only the session currently collecting errors for each token. The complete list is
        /// always read from disk by GetSessions.
        /// </summary>
        Dictionary<Guid, ServerSessionData> serverSessions = new Dictionary<Guid, ServerSessionData>();

        public AgentStorageManager()
        {
        }

        internal String GetTempDir(Guid serverToken)
        {
            // Gives the TEMP subfolder of the token's session folder.
            return GetSessionDataPath(serverToken).Combine("TEMP");
        }

        String GetSessionDataPath(Guid serverToken)
        {
            return AgentConfigurator.PersistentDataPath.Combine(serverToken.ToString());
        }

        internal IErrorListener GetErrorListener(Guid serverToken)
        {
            return new ErrorListener(serverToken, this);
        }

        internal IList<ServerSession> GetSessions(Guid serverToken)
        {
            lock (serverSessions)
            {
                // Sessions are read from the token's folder on every call, not from the cache, and
                // are returned in the order set by ServerSessionComparer.
                ServerSessionHelper helper = new ServerSessionHelper(true, new ErrorTracer());

                List<ServerSession> sessionList = new List<ServerSession>(helper.GetServerSessions(GetSessionDataPath(serverToken)));
                sessionList.Sort(new ServerSessionComparer());

                return sessionList;
            }
        }

        ServerSessionData GetSession(Guid serverToken)
        {
            lock (serverSessions)
            {
                ServerSessionData session;
                // The first call for a token creates and caches a new session stamped with the
                // current Version and Edition. Later calls return that same object until
                // RotateSession removes it.
                if (!serverSessions.TryGetValue(serverToken, out session))
                {
                    session = new ServerSessionData(new ServerSession()
                    {
                        Version = Funcs.Version,
                        Edition = Globals.Edition
                    });

                    serverSessions.Add(serverToken, session);
                }

                return session;
            }
        }

        void AddError(Guid serverToken, Error error)
        {
            lock (serverSessions)
            {
                GetSession(serverToken).AddError(error);

                // The file is saved after every single error, so what is on disk already includes
                // each error as soon as it is added.
                SaveSession(serverToken);
            }
        }

        void SaveSession(Guid serverToken)
        {
            lock (serverSessions)
            {
                ServerSessionData session;
                // Does nothing when the token has no cached session. Otherwise it writes to the
                // session's SessionName inside the token's folder.
                if (serverSessions.TryGetValue(serverToken, out session))
                {
                    String sessionFile = AgentConfigurator.PersistentDataPath.Combine(serverToken.ToString(), session.SessionName);
                    ServerSessionLoader.SaveToFile(session.Session, sessionFile);
                }
            }
        }

        internal IList<ServerSession> RotateSession(Guid serverToken)
        {
            lock (serverSessions)
            {
                // With the cached entry gone, the next AddError for this token goes through
                // GetSession and starts a new ServerSessionData.
                serverSessions.Remove(serverToken);

                return GetSessions(serverToken);
            }
        }

        internal void RetainSessions(Guid serverToken, TimeSpan age)
        {
            lock (serverSessions)
            {
                // Example: at 12:00 UTC with an age of 24 hours, minTime is 12:00 the day before,
                // so a session that started at 11:00 that day is removed and one from 13:00 is
                // kept.
                DateTime minTime = DateTime.UtcNow - age;
                foreach (ServerSession session in GetSessions(serverToken))
                {
                    if (session.StartTime < minTime)
                    {
                        ServerSessionHelper.RemoveSessionData(AgentConfigurator.PersistentDataPath.Combine(serverToken.ToString()), session);
                    }
                }
            }
        }

        /// <summary>
        /// Ties one server token to its manager, so code that reports errors through IErrorListener
        /// never needs to know the token.
        /// </summary>
        sealed class ErrorListener : IErrorListener
        {
            Guid serverToken;
            AgentStorageManager manager;

            public ErrorListener(Guid serverToken, AgentStorageManager manager)
            {
                this.serverToken = serverToken;
                this.manager = manager;
            }

            public void Add(Error error)
            {
                this.manager.AddError(serverToken, error);
            }
        }
    }
}
