// Stands in for the vSphere SDK sample helper "ClientUtils" ServiceUtil: logs on to the
// service named by the arguments and off again.
using VimApi;

namespace ClientUtils
{
    public class ServiceUtil
    {
        private readonly ClientInfo clientInfo;

        public ServiceUtil(ClientInfo clientInfo)
        {
            this.clientInfo = clientInfo;
        }

        public UserSession ClientConnect()
        {
            ServiceConnection connection = clientInfo.Connection;
            var serviceInstance = new ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" };
            connection.ServiceContent = connection.Service.RetrieveServiceContent(serviceInstance);
            return connection.Service.Login(connection.ServiceContent.sessionManager,
                clientInfo.GetOption("username"), clientInfo.GetOption("password"), null);
        }

        public void ClientDisconnect()
        {
            ServiceConnection connection = clientInfo.Connection;
            connection.Service.Logout(connection.ServiceContent.sessionManager);
        }
    }
}
