/*
 * Supplies scheduled-task names and session provider settings for the
 * sessioninterfaces.IScheduleTasksNames contract. Most values are read from TechnicalResources.
 */
using FSCRLib.Properties;

namespace FSCRLib
{
    public class ScheduleTaskNames : sessioninterfaces.IScheduleTasksNames
    {
        private string managementConsoleName = TechnicalResources.EllavanManagementConsole;
        private string taskNameEnding = v.mv(912330667);

        public string OldTaskName
        {
            get
            {
                return TechnicalResources.OldTaskName;
            }
        }

        public string LongTaskNameSuffix
        {
            get
            {
                // The long name is built from the management console name, a separator, the
                // long-task suffix and a fixed ending. MiddlePart returns that suffix alone.
                return managementConsoleName + v.mv(912330334) + TechnicalResources.LongTaskSuffix + taskNameEnding;
            }
        }

        public sessioninterfaces.ProviderParameterStyle providerParameterStyle
        {
            get
            {
                // The resource text is parsed with int.Parse on every read, so non-numeric text
                // throws FormatException. The resulting number is cast directly to the enum.
                return (sessioninterfaces.ProviderParameterStyle)int.Parse(TechnicalResources.ProviderEnumStyle);
            }
        }

        public sessioninterfaces.eSessionProvider providerEnum
        {
            get
            {
                return (sessioninterfaces.eSessionProvider)int.Parse(TechnicalResources.ProviderEnumInt);
            }
        }

        public string MiddlePart
        {
            get
            {
                return TechnicalResources.LongTaskSuffix;
            }
        }
    }
}
