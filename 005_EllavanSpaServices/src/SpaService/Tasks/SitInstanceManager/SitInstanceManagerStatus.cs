/*
 * Holds the serializable collection task state and the time it was stored, which the status
 * provider reads and writes as a whole.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.Spa.Services.Interfaces.StateInTime;

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
    [DataContract]
    public class SitInstanceManagerStatus
    {
        private InstanceTaskStates currentState;
        private DateTime activeTime;

        /// <summary>
        /// A default instance stands for a state that was never stored: Undefined at
        /// DateTime.MinValue.
        /// </summary>
        public SitInstanceManagerStatus()
        {
            State = InstanceTaskStates.Undefined;
            UpdateTime = DateTime.MinValue;
        }

        public SitInstanceManagerStatus(InstanceTaskStates state, DateTime time)
        {
            State = state;
            UpdateTime = time;
        }

        [DataMember]
        public InstanceTaskStates State
        {
            get { return currentState; }
            set { currentState = value; }
        }

        [DataMember]
        public DateTime UpdateTime
        {
            get { return activeTime; }
            set { activeTime = value; }
        }

        public override string ToString()
        {
            return
                $"IS Task State: {State.ToString()}{Environment.NewLine}IS Task Time: {UpdateTime.ToString()}";
        }
    }
}
