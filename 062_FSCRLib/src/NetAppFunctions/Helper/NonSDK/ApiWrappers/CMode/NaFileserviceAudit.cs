/*
 * Config sends a fresh get request on every read and returns a newly parsed object. Rotate sends a
 * RotateMessage and checks only the reply's status.
 */
namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    internal class NaFileserviceAudit : BaseWrapper
    {
        public FileserviceAuditConfig Config
        {
            get
            {
                FileserviceAuditConfigMessage configMessage = new FileserviceAuditConfigMessage();
                FileserviceAuditConfigtResultMessage result =
                    new FileserviceAuditConfigtResultMessage(Connection.WriteRequest(configMessage));

                return result.Config;
            }
        }

        public void Rotate()
        {
            RotateMessage configMessage = new RotateMessage();
            Connection.WriteRequest(configMessage).Result.CheckStatus();
        }
    }
}
