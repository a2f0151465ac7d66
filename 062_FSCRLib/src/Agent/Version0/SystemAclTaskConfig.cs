/*
 * Pairs a SystemAclTask with the recurrent scheduling settings of its base class and renders both
 * as a one-line description.
 */
using System;
using System.Xml.Serialization;

using FSCRLib.Agent.Operations;

namespace FSCRLib.Agent.Version0
{
    [Serializable]
    public class SystemAclTaskConfig : RecurrentTaskConfigBase
    {
        private SystemAclTask activity;

        internal SystemAclTaskConfig()
        {
            // New configs get change and update stamps at the current UTC time, and LastComplete
            // is set to MinValue.
            LastUpdate = DateTime.UtcNow;
            LastChange = DateTime.UtcNow;
            LastComplete = DateTime.MinValue;
        }

        public SystemAclTask Activity
        {
            get { return activity; }
            set { activity = value; }
        }

        public override string ToString()
        {
            // For an Append task this gives
            // task_type=Append|server|object|guid|interval|ttl|runtime|speed, and it throws if
            // Activity is null.
            return "task_type=" + string.Join("|", new string[]
            {
                Activity.Action.ToString(), Activity.ServerName, Activity.ManagedObjectName,
                StorageId.ToString(), IntervalSeconds.ToString(), TtlMinutes.ToString(),
                RuntimeLimitMinutes.ToString(), Activity.SpeedLimit.ToString()
            });
        }
    }
}
