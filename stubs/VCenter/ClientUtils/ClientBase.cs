// Stands in for the vSphere SDK sample helper "ClientUtils" (ClientBase) that 094's
// ConnectionHelper logs on with. Written from that caller: a client built from a service
// definition file name and the program's arguments, holding the connection state in clientInfo.
namespace ClientUtils
{
    public class ClientBase
    {
        public ClientInfo clientInfo;

        public ClientBase(string serviceDefinitionFile, string[] args)
        {
            clientInfo = new ClientInfo(serviceDefinitionFile, args);
        }
    }
}
