/*
 * Collects Windows event logs by building one collector task per stored state and running them
 * through the base class. The filter picks Vista-and-later success and failure events; on a
 * server's first collection it uses the plain success filter, and otherwise the _WO_4907 variant.
 * logtype adds account-logon audit types to each task.
 */
using System.Collections.Generic;
using EventCollectorLib;
using FSCRLib.EventLogManagement;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;

namespace FSCRLib.DataCollectors.EventLog
{
    internal class EcRunnerForWindows : EcRunner
    {
        /// <summary>
        /// Values 1 and 2 are cast straight to the account-logon event type, 3 adds both success
        /// and failure, and any other value adds none.
        /// </summary>
        private int logtype;
        private bool isServerFirstCollect;
        public EcRunnerForWindows(string computerTempPath, string physicalFilePath, int logtype, bool isServerFirstCollect)
            : base(computerTempPath, physicalFilePath)
        {
            this.logtype = logtype;
            this.isServerFirstCollect = isServerFirstCollect;
        }

        public override ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> states, string savePath, IErrorListener errorListener)
        {
            var taskConfigs = GenerateTaskConfigList(states, savePath);
            return RunEcAndProcessResult(taskConfigs, errorListener);
        }

        /// <summary>
        /// Every task resumes from its state's LastRN and LastTW and saves to savePath; an empty
        /// states collection gives no tasks.
        /// </summary>
        protected virtual ICollection<ITaskConfig> GenerateTaskConfigList(ICollection<LastEventInfo> states, string savePath)
        {
            var resultList = new List<ITaskConfig>();

            var includeEventsFormat = Funcs.Formatter(
                TechnicalResources.STR_XML_INCLUDING_FILTER,
                (isServerFirstCollect ? TechnicalResources.STR_XML_FILTER_SUCCESS_VISTA_PLUS : TechnicalResources.STR_XML_FILTER_SUCCESS_VISTA_PLUS_WO_4907) + TechnicalResources.STR_XML_FILTER_FAILURE_VISTA_PLUS);
            var excludeEventsFormat = Funcs.Formatter(TechnicalResources.STR_XML_EXCLUDING_FILTER, string.Empty);
            var currentLogFilterFormat = Funcs.Formatter(TechnicalResources.STR_XML_FILTER, includeEventsFormat, excludeEventsFormat);
            foreach (var state in states)
            {
                ITaskConfig info = new TaskConfigClass();
                info.SetEventLog(state.LogName);
                info.SetFilter(currentLogFilterFormat);
                info.SetLastPosition(state.LastRN, state.LastTW);
                info.SetSavePath(savePath);
                info.PreferredAPI = eCOLLECT_API.eWINEVT;
                if ((logtype) < 3 && logtype > 0)
                {
                    info.AddPolicyAuditEventTypeEx(eAUDIT_POLICY_CATEGORY.eACCOUNT_LOGON, (eAUDIT_POLICY_EVENT_TYPE)logtype);
                }
                else if (logtype == 3)
                {
                    info.AddPolicyAuditEventTypeEx(eAUDIT_POLICY_CATEGORY.eACCOUNT_LOGON, eAUDIT_POLICY_EVENT_TYPE.eSUCCESS);
                    info.AddPolicyAuditEventTypeEx(eAUDIT_POLICY_CATEGORY.eACCOUNT_LOGON, eAUDIT_POLICY_EVENT_TYPE.eFAILURE);
                }
                resultList.Add(info);
            }
            return resultList;
        }
    }
}
