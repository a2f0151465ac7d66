using System;
using System.Xml.Serialization;
using SCMLib;
using SCMLib.Throttling;
using SCMLib.Agent.PlanConfig;

namespace SCMLib.Agent.Config.Version0
{
	/// <summary>
	/// Версия данных для агента
	/// </summary>
    [Serializable]
    public class AgentConfig
	{
		/// <summary>
		/// Internal constructor; instances come from configuration loading or from Clone, not from
		/// outside the assembly.
		/// </summary>
		internal AgentConfig()
		{
		}

        /// <summary>
        /// Auto by default, until the host's plan config names an engine.
        /// </summary>
        private CpuLimitEngine m_cpuRateLimitEngine = CpuLimitEngine.Auto;
		/// <summary>
		/// Движок лимитирования процессорного времени
		/// </summary>
        public CpuLimitEngine CpuRateLimitEngine
		{
            get { return m_cpuRateLimitEngine; }
            set { m_cpuRateLimitEngine = value; }
		}

        /// <summary>
        /// No default and no range check; the value is stored as given, even outside 0..100.
        /// </summary>
        private int m_cpuRate;
		/// <summary>
        /// Процент процессорного времени, которое можно использовать
		/// </summary>
        public int CpuRate
		{
            get { return m_cpuRate; }
            set { m_cpuRate = value; }
		}

        /// <summary>
        /// Megabytes, per the property name; defaults to 0 and is not validated here.
        /// </summary>
        private int m_freeSpaceLowLimit;
		/// <summary>
        /// Порог свободного места на диске, после которого работа будет приостановлена 
		/// </summary>
        public int FreeSpaceLowLimitMB
		{
            get { return m_freeSpaceLowLimit; }
            set { m_freeSpaceLowLimit = value; }
		}

        /// <summary>
        /// Default level is 25; stored unchecked.
        /// </summary>
        private uint m_traceLevel = 25;
        /// <summary>
        /// Уровень детализации логирования
        /// </summary>
        public uint TraceLevel
        {
            get { return m_traceLevel; }
            set { m_traceLevel = value; }
        }

        /// <summary>
        /// Defaults are 5 threads for 10 pipes, so fewer threads than pipes unless reconfigured.
        /// </summary>
        private int m_npServerThreadCount = 5;
        /// <summary>
        /// количество потоков, обрабатывающих пайпы в сервере именованных каналов
        /// </summary>
        public int NpServerThreadCount
        {
            get { return m_npServerThreadCount; }
            set { m_npServerThreadCount = value; }
        }

        private int m_npServerPipeCount = 10;
        /// <summary>
        /// количество пайпов в  сервере именованных каналов
        /// </summary>
        public int NpServerPipeCount
        {
            get { return m_npServerPipeCount; }
            set { m_npServerPipeCount = value; }
        }

        private bool m_lowDiskSpaceMode = false;
        /// <summary>
        /// Причина, по которой Агент в Decline моде
        /// </summary>
        public bool LowDiskSpaceMode
        {
            get { return m_lowDiskSpaceMode; }
            set { m_lowDiskSpaceMode = value; }
        }

        /// <summary>
        /// With the size limit below, the default group takes at most 2 files of 100 MB each, 200
        /// MB in total.
        /// </summary>
        private int m_loggerAgentDefaultGroupFileCount = 2;
        /// <summary>
        /// Количество файлов группы агента по умолчанию
        /// </summary>
        public int LoggerAgentDefaultGroupFileCount
        {
            get { return m_loggerAgentDefaultGroupFileCount; }
            set { m_loggerAgentDefaultGroupFileCount = value; }
        }

        private int m_loggerAgentDefaultGroupFileSizeMBLimit = 100;
        /// <summary>
        /// Предельный размер файлов группы агента по умолчанию
        /// </summary>
        public int LoggerAgentDefaultGroupFileSizeMB
        {
            get { return m_loggerAgentDefaultGroupFileSizeMBLimit; }
            set { m_loggerAgentDefaultGroupFileSizeMBLimit = value; }
        }

        /// <summary>
        /// The default text is formatted once at construction with error number 168; a value set
        /// later replaces it whole.
        /// </summary>
        private string m_watchdogPolicy = string.Format("Произошла неизвестная ошибка. Произведите перезагрузку компьютера. Если перезагрузка не помогла, то обратитесь в компанию DalsaNor Technologies. Номер ошибки: {0}", 168);
        /// <summary>
        /// Политика, которая будет применена к агенту в случае его "тихого" падения.
        /// </summary>
	    public string WatchdogPolicy
	    {
            get { return m_watchdogPolicy; }
            set { m_watchdogPolicy = value; }
	    }

        public AgentConfig Clone()
        {
            // Deep copy, so changing the clone's settings never touches this instance; a field
            // added to this class must be copyable by DeepCopy to survive cloning.
            return Funcs.DeepCopy<AgentConfig>(this);
        }          
	}
}
