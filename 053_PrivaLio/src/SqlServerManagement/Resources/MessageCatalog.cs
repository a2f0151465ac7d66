using System.Resources;

namespace PrivaLio.SqlServerManagement
{
    /// <summary>
    /// Reads the texts of MessageCatalog.resx.
    /// </summary>
    internal static class MessageCatalog
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PrivaLio.SqlServerManagement.MessageCatalog", typeof(MessageCatalog).Assembly);

        internal static string ConnectingToServerLabel()
        {
            return resourceManager.GetString("ConnectingToServerLabel");
        }

        internal static string ConnectionNotEstablished()
        {
            return resourceManager.GetString("ConnectionNotEstablished");
        }

        internal static string ExceptionBodyServiceStoppedOrMissing()
        {
            return resourceManager.GetString("ExceptionBodyServiceStoppedOrMissing");
        }

        internal static string ExceptionBodyWMIProviderNotAvailable()
        {
            return resourceManager.GetString("ExceptionBodyWMIProviderNotAvailable");
        }

        internal static string TcpIpIsDisabled()
        {
            return resourceManager.GetString("TcpIpIsDisabled");
        }
    }
}
