using System.Net;
using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.DomainModel.ActiveDirectory
{
    /// <summary>
    /// Finds the computer named in an event or a log record, creating it when it is not known yet.
    /// </summary>
    public interface IComputerProvider
    {
        Computer GetComputerByName(string computerName);

        Computer GetComputerByIP(IPAddress ipAddress);

        Computer GetComputerByIISLogRecord(IISLogRecord record);
    }
}
