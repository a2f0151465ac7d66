/*
 * Holds one snapshot record: a creation time, a state and a list of server session files, exposed
 * as plain properties so the XML serializer in StateInTimeSessionLoader can write and read it.
 */
using System;
using System.Collections.ObjectModel;
using SCMLib.NMC.NmcSessions;

namespace SCMLib.StateInTime
{
    [Serializable]
    public class StateInTimeSession
    {
        private readonly Collection<ServerSessionFile> serverSessionFiles;

        private DateTime creationTime;

        private StateInTimeSessionState state;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor on load, and creating the list here
        /// keeps ServerSessionFiles from ever being null.
        /// </summary>
        public StateInTimeSession()
        {
            this.serverSessionFiles = new Collection<ServerSessionFile>();
        }

        public DateTime CreationTime
        {
            get
            {
                return this.creationTime;
            }
            set
            {
                this.creationTime = value;
            }
        }

        public StateInTimeSessionState State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.state = value;
            }
        }

        /// <summary>
        /// The property is get-only, so code and the XML serializer fill the list in place rather
        /// than replacing it.
        /// </summary>
        public Collection<ServerSessionFile> ServerSessionFiles
        {
            get
            {
                return this.serverSessionFiles;
            }
        }
    }
}
