/*
 * Serializable description of a snapshot collection job: the target object and server, path lists,
 * options, an access error limit and the account used to collect. Most members are plain get/set
 * pairs, and two behave differently. Before serialization every list, including each inner list of
 * the nested ones, is replaced by a fresh List copy. OmitCollectLines also recreates its list on
 * read whenever the field is null.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerSessions;
using FSCRLib.Impl;
using System.Runtime.Serialization;


namespace FSCRLib.Agent.Operations
{
    [Serializable()]
    public class SnapshotTask
    {
        #region Fields

        private List<string> omitCollectLines = new List<string>();

        private string managedObjectName;
        private List<string> spList = new List<string>();

        /// <summary>Server name.</summary>
        private string serverName;

        /// <summary>List of paths to be collected</summary>
        private List<List<string>> mappedPaths = new List<List<string>>();
        /// <summary>List of collecting schedules</summary>        
        private List<List<string>> pathBounds = new List<List<string>>();
        /// <summary>Task options</summary>
        private SnapshotCollector.Options options;
        /// <summary>
        /// No range check is made on this limit; any int can be assigned.
        /// </summary>
        private int accessErrorLimit;
        private string userAccount;
        private string userPassword;

        #endregion Fields

        #region Methods

        public SnapshotTask() { }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext sc)
        {
            // After this runs, lists handed out by the getters before serialization are no longer
            // the ones this object holds, so later changes made through them do not reach this
            // object.
            if (this.omitCollectLines != null)
                omitCollectLines = new List<string>(this.omitCollectLines);
            if (this.spList != null)
                spList = new List<string>(this.spList);
            if (this.mappedPaths != null)
            {
                // Inner lists are swapped inside the existing outer list before the outer one is
                // copied, so a caller still holding the old outer list also sees the copied inner
                // lists.
                for (int i = 0; i < mappedPaths.Count; i++)
                    mappedPaths[i] = new List<string>(mappedPaths[i]);
                mappedPaths = new List<List<string>>(mappedPaths);
            }
            if (this.pathBounds != null)
            {
                for (int i = 0; i < pathBounds.Count; i++)
                    pathBounds[i] = new List<string>(pathBounds[i]);
                pathBounds = new List<List<string>>(pathBounds);
            }
        }

        #endregion Methods

        #region Properties

        public string ManagedObjectName
        {
            get { return this.managedObjectName; }
            set { this.managedObjectName = value; }
        }

        public List<string> OmitCollectLines
        {
            get 
            {
                // Because of this lazy creation, the getter never returns null, even after null
                // was assigned; the other list getters return whatever was set, null included.
                if (this.omitCollectLines == null)
                    this.omitCollectLines = new List<string>();
                return this.omitCollectLines; 
            }
            set { this.omitCollectLines = value; }
        }

        public List<string> SpList
        {
            get { return this.spList; }
            set { this.spList = value; }
        }

        public bool IsLocal
        {
            // IsLocal has no field of its own and simply forwards to Options.
            get { return this.Options.IsLocal; }
        }

        public string ServerName
        {
            get { return this.serverName; }
            set { this.serverName = value; }
        }

        public List<List<string>> MappedPaths
        {
            get { return this.mappedPaths; }
            set { this.mappedPaths = value; }
        }       

        public List<List<string>> PathBounds
        {
            get { return this.pathBounds; }
            set { this.pathBounds = value; }
        }

        public SnapshotCollector.Options Options
        {
            get { return this.options; }
            set { this.options = value; }
        }

        public int AccessErrorLimit
        {
            get { return this.accessErrorLimit; }
            set { this.accessErrorLimit = value; }
        }

        public string UserAccount
        {
            get { return this.userAccount; }
            set { this.userAccount = value; }
        }

        public string UserPassword
        {
            get { return this.userPassword; }
            set { this.userPassword = value; }
        }
        #endregion Properties
    }
}
