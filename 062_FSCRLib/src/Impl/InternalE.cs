/*
 * Contracts for learning about servers by name: the server type with or without explicit
 * credentials and, internally, per-server credentials, impersonation token, NetApp and Isilon
 * settings, share names, and a type provider bound to chosen credentials. INodeServerInfoProvider
 * extends the credentialed variant, so implementers must supply both.
 */
using System.Net;
using FSCRLib.ConfServer;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.TaskInfo;

namespace FSCRLib.Impl
{

    public interface INodeServerTypeProvider
    {
        ServerType GetServerType(string serverName);
    }

    public interface INodeServerTypeProvider2
    {
        ServerType GetServerType(string serverName, NetworkCredential nc);
    }

    interface INodeServerInfoProvider : INodeServerTypeProvider2 
    {
        NetworkCredential GetCredentials(string p0);
        ImpersonationToken GetToken(string p0);
        sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource GetNetAppSettings(string p0);
        sessioninterfaces.ComputerCollectionTypes.IsilonFileServerSource GetIsilonSettings(string p0);

        System.Collections.Generic.ICollection<string> GetShareByServer(string p0);

        INodeServerTypeProvider GetServerTypeProvider(NetworkCredential p0);
    }
}
