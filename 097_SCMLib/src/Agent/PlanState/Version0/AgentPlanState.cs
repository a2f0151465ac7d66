/*
 * Holds an agent's per-plan schedule state: when a forced launch was requested and by which caller
 * time, the last completed forced launch and its status, config update times, and a population
 * time. The property accessors read and write their fields without locking. Only
 * ShiftLastCompletedForcedLaunch and Clone take lockObj, so those two never interleave.
 */
using SCMLib.ConfServer.DataCollection;
using SCMLib.NMC.PlanState.Version0;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.Agent.PlanState.Version0
{
    [Serializable]
    [DataContract]
    public class AgentPlanState : BasePlanState, IAgentPlanState, ICloneable
    {
        /// <summary>
        /// MemberwiseClone copies this reference as is, so a clone shares its lock object with the
        /// original.
        /// </summary>
        private object lockObj = new object();

        private DateTime forcedLaunch;
        private DateTime lastCompletedForcedLaunch;

        private DateTime forcedLaunchCallerTime;
        private DateTime lastCompletedForcedLaunchCallerTime;

        private DateTime lastConfigUpdateAttempt;
        private DateTime lastConfigUpdate;

        private DataCollectionStatus lastCompletedForceStatus;

        private DateTime lastPopulation;

        protected AgentPlanState()
        {
            // The status defaults to Completed only through this constructor; the mpId constructor
            // leaves it at the enum's default value.
            LastCompletedForceStatus = DataCollectionStatus.Completed;
        }

        public AgentPlanState(string mpId) : base(mpId)
        { }

        /// <summary>
        /// EmitDefaultValue = false makes DataContractSerializer omit the value while it equals
        /// default(DateTime), so unset times are not written out.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime ForcedLaunch
        {
            get => forcedLaunch;
            set => forcedLaunch = value;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime LastCompletedForcedLaunch
        {
            get => lastCompletedForcedLaunch;
            set => lastCompletedForcedLaunch = value;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime ForcedLaunchCallerTime
        {
            get => forcedLaunchCallerTime;
            set => forcedLaunchCallerTime = value;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime LastCompletedForcedLaunchCallerTime
        {
            get => lastCompletedForcedLaunchCallerTime;
            set => lastCompletedForcedLaunchCallerTime = value;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime LastConfigUpdateAttempt
        {
            get => lastConfigUpdateAttempt;
            set => lastConfigUpdateAttempt = value;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime LastConfigUpdate
        {
            get => lastConfigUpdate;
            set => lastConfigUpdate = value;
        }

        /// <summary>
        /// Without the flags used on the DateTime members, the status is always written, even at
        /// its default value.
        /// </summary>
        [DataMember]
        public DataCollectionStatus LastCompletedForceStatus
        {
            get => lastCompletedForceStatus;
            set => lastCompletedForceStatus = value;
        }

        /// <summary>
        /// With [DataContract] on the class and no [DataMember] here, DataContractSerializer also
        /// skips this value, as does XmlSerializer.
        /// </summary>
        [XmlIgnore]
        public DateTime LastPopulation
        {
            get => lastPopulation;
            set => lastPopulation = value;
        }

        public void ShiftLastCompletedForcedLaunch()
        {
            lock (lockObj)
            {
                // Both completed values are copied under the lock, so Clone, which takes the same
                // lock, never copies a pair that this method has only half updated.
                LastCompletedForcedLaunch = ForcedLaunch;
                LastCompletedForcedLaunchCallerTime = ForcedLaunchCallerTime;
            }
        }

        public object Clone()
        {
            lock (lockObj)
            {
                // The copy is shallow: value fields are duplicated and reference fields are
                // shared.
                return MemberwiseClone();
            }
        }
    }
}
