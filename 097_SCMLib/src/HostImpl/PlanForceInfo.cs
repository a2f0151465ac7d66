/*
 * Serializable data contract carrying a monitoring plan id, empty by default, and a time.
 */
using System;
using System.Runtime.Serialization;

namespace SCMLib.HostImpl
{
    [Serializable]
    [DataContract]
    public class PlanForceInfo
    {
        private string monitoringPlanId = string.Empty;
        [DataMember]
        public string MonitoringPlanId
        {
            get { return monitoringPlanId; }
            set { monitoringPlanId = value; }
        }

        private DateTime time = DateTime.MinValue;
        /// <summary>
        /// While Time is still DateTime.MinValue it is left out when serialized, and it may be
        /// missing on read.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }
    }
}
