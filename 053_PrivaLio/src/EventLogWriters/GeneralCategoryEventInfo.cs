/*
 * Event-log record for general-category events that captures the managed object name, the server
 * where the event was detected and the account running the code; the error message and error
 * location fields start empty.
 */
namespace PrivaLio.EventLogWriters
{
    public class GeneralCategoryEventInfo : EllaVanEventLogInfo
    {
        public string ErrorMessageText = string.Empty;
        public string UserNameUnderRunAs = string.Empty;
        public string ErrorLocation = string.Empty;

        public GeneralCategoryEventInfo(string MOname, string userNameUnderRunAs)
            : this(MOname)
        {
            this.UserNameUnderRunAs = userNameUnderRunAs;
        }

        public GeneralCategoryEventInfo(string MOname)
        {
            ManagedObject = MOname;
            WhereDetected = AD_Utils.GetServer();
            
            try
            {
                UserNameUnderRunAs = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
            }
            catch
            {
                UserNameUnderRunAs = "NO RUN_AS WAS USED";
            }
        }
    }
}
