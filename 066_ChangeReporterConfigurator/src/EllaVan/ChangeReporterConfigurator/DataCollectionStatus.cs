/*
 * Carries one data collection status report: the managed object and audited system it concerns,
 * its State, when that status was set, the last collection time, a description and a ResponseAlive
 * flag. Every value is a plain settable field, and nothing checks them against each other.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class DataCollectionStatus
    {
        /// <summary>
        /// RunInProgress is 0, so a newly created status reads RunInProgress until Status is set.
        /// </summary>
        public enum State
        {
            RunInProgress = 0,
            StopInProgress,
            Completed,
            Failed,
            PartialCompleted
        }

        private Guid _ManagedObject;

        private Guid _AuditedSystem;

        private State _Status;

        private DateTime _StatusDateTime;
        
        /// <summary>
        /// Nullable, so null can mean that no collection time is known. StatusDateTime, by
        /// contrast, defaults to DateTime.MinValue.
        /// </summary>
        private DateTime? _LastDataCollectionTime;
        
        private string _Description;
        
        private bool _ResponseAlive;

        public Guid ManagedObject
        {
            get { return _ManagedObject; }
            set { _ManagedObject = value; }
        }

        public Guid AuditedSystem
        {
            get { return _AuditedSystem; }
            set { _AuditedSystem = value; }
        }

        public State Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public DateTime StatusDateTime
        {
            get { return _StatusDateTime; }
            set { _StatusDateTime = value; }
        }

        public DateTime? LastDataCollectionTime
        {
            get { return _LastDataCollectionTime; }
            set { _LastDataCollectionTime = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public bool ResponseAlive
        {
            get { return _ResponseAlive; }
            set { _ResponseAlive = value; }
        }
    }
}
