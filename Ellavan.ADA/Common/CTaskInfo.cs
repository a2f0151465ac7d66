using System;
using System.Collections.ObjectModel;
using System.Security;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// One audited container (a domain) as the configuration server holds it: its ids, the account
    /// its data is collected with and the long-term storage its snapshots are kept in.
    /// </summary>
    public class CTaskInfo
    {
        public CTaskInfo()
        {
            DataProcessingAccount = new AccountCredentials();
            LongTermStorageSettings = new LongTermStorageSettings();
            LongTermStorageRepository = new LongTermStorageRepository(this);
        }

        public Guid ContainerId { get; set; }

        public Guid ScopeItemId { get; set; }

        public Guid AuditedSystemId { get; set; }

        public string DomainName { get; set; }

        /// <summary>Whether the task keeps logon sessions (so logon events must be audited).</summary>
        public bool LogonSessionStorageEnabled { get; set; }

        public AccountCredentials DataProcessingAccount { get; set; }

        public LongTermStorageSettings LongTermStorageSettings { get; set; }

        public LongTermStorageRepository LongTermStorageRepository { get; private set; }
    }

    /// <summary>An account given as user name and password; no user name means the process's own.</summary>
    public class AccountCredentials
    {
        public string UserName { get; set; }

        public SecureString Password { get; set; }
    }

    /// <summary>Where the long-term storage is and the account (if any) it is reached with.</summary>
    public class LongTermStorageSettings
    {
        public string Path { get; set; }

        public bool UseCustomCredentials { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>A task's folders in the long-term storage.</summary>
    public class LongTermStorageRepository
    {
        public LongTermStorageRepository(CTaskInfo task)
        {
            ActiveDirectory = new ActiveDirectoryRepository(task);
        }

        public ActiveDirectoryRepository ActiveDirectory { get; private set; }
    }

    /// <summary>
    /// The folder of a task's directory snapshots: {storage}/{container id}/ActiveDirectory, one
    /// file per snapshot named after its time (ADSnapshot.ConstructFileName).
    /// </summary>
    public class ActiveDirectoryRepository
    {
        private readonly CTaskInfo task;

        public ActiveDirectoryRepository(CTaskInfo task)
        {
            this.task = task;
        }

        public string Path
        {
            get { return System.IO.Path.Combine(task.LongTermStorageSettings.Path ?? string.Empty, task.ContainerId.ToString(), "ActiveDirectory"); }
        }

        public Collection<SnapshotInformation> GetActiveDirectorySnapshots()
        {
            var snapshots = new Collection<SnapshotInformation>();
            if (!System.IO.Directory.Exists(Path))
            {
                return snapshots;
            }

            foreach (string file in System.IO.Directory.GetFiles(Path, "*" + ADSnapshot.FileExtension))
            {
                DateTime time;
                if (ADSnapshot.TryParseFileName(System.IO.Path.GetFileName(file), out time))
                {
                    snapshots.Add(new SnapshotInformation { Name = System.IO.Path.GetFileName(file), TimeOfSnapshot = time });
                }
            }
            return snapshots;
        }
    }
}
