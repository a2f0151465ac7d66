using PrivaLio;

namespace sessioninterfaces
{
    /// <summary>
    /// Sends the reports and returns any non-fatal problems through the warnings array.
    /// </summary>
    public interface ISubscriptionMailer
    {
        void SendSrsReports(ISMTPSettings serverParams, ISubscriptionMailParameters mailParameters, out string[] warnings);
    }
}
