// Stands in for the vSphere SDK sample helper "ClientUtils" ServiceConnection: the VimService
// proxy pointed at the --url argument, keeping the session cookie, and the ServiceContent read
// at logon.
using System.Net;
using VimApi;

namespace ClientUtils
{
    public class ServiceConnection
    {
        private readonly ClientInfo clientInfo;

        public ServiceConnection(ClientInfo clientInfo)
        {
            this.clientInfo = clientInfo;
            if (clientInfo.Connection != null)
            {
                Service = clientInfo.Connection.Service;
                ServiceContent = clientInfo.Connection.ServiceContent;
                return;
            }
            Service = new VimService();
            Service.Url = clientInfo.GetOption("url");
            Service.CookieContainer = new CookieContainer();
        }

        public VimService Service { get; private set; }

        public ServiceContent ServiceContent { get; internal set; }
    }
}
