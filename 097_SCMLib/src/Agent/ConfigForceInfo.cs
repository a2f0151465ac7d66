/*
 * Carries two collections back to the agent, one of per-plan force information and one of agent
 * plan configs, both marked serializable.
 */
using System;
using System.Collections.ObjectModel;

using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.HostImpl;

namespace SCMLib.Agent
{
    [Serializable]
    public class ConfigForceInfo
    {
        private Collection<PlanForceInfo> m_planForceInfoList;
        private Collection<AgentPlanConfig> m_planConfigList;

        #region Ctor(s)
        /// <summary>
        /// Both collections start empty, never null, and their setters are private, so callers add
        /// to these instances rather than replacing them.
        /// </summary>
        internal ConfigForceInfo()
        {
            PlanConfigList = new Collection<AgentPlanConfig>();
            PlanForceInfoList = new Collection<PlanForceInfo>();
        }
        #endregion

        #region Property(ies)
        public Collection<PlanForceInfo> PlanForceInfoList
        {
            get { return m_planForceInfoList; }
            private set { m_planForceInfoList = value; }
        }

        public Collection<AgentPlanConfig> PlanConfigList
        {
            get { return m_planConfigList; }
            private set { m_planConfigList = value; }
        } 
        #endregion
    }
}
