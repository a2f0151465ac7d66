/*
 * Holds the serializable settings of a system ACL task on top of SnapshotTask: an SDDL audit
 * string, the action to take, a speed limit and two error limits. When the task is scheduled, its
 * action decides whether it is removed or added and updated.
 */
using System;

namespace FSCRLib.Agent.Operations
{
    [Serializable]
    public class SystemAclTask : SnapshotTask
    {
        private string sddlAudit;
        private ActionType action;
        private int speedLimit;
        private int incorrectAuditErrorLimit;
        private int unnecessaryAuditErrorLimit;

        public string SddlAudit
        {
            get { return sddlAudit; }
            set { sddlAudit = value; }
        }

        public ActionType Action
        {
            get { return action; }
            set { action = value; }
        }

        public int SpeedLimit
        {
            get { return speedLimit; }
            set { speedLimit = value; }
        }

        public int IncorrectAuditErrorLimit
        {
            get { return incorrectAuditErrorLimit; }
            set { incorrectAuditErrorLimit = value; }
        }

        public int UnnecessaryAuditErrorLimit
        {
            get { return unnecessaryAuditErrorLimit; }
            set { unnecessaryAuditErrorLimit = value; }
        }

        /// <summary>
        /// DisableTask makes SystemAclSchedule remove the task from the monitor, while every other
        /// value adds or updates it.
        /// </summary>
        public enum ActionType
        {
            Check,
            Overwrite,
            Append,
            DisableTask
        }
    }
}
