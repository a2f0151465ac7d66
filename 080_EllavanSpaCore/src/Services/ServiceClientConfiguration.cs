/*
 * Immutable pair of a loaded .NET Configuration and the NetworkCredential to use with it. Both
 * values are stored exactly as given, null included, and exposed through read-only properties.
 */
using System.Configuration;
using System.ServiceModel.Configuration;
using System.Net;

namespace Ellavan.Spa.Core.Services
{
    public class ServiceClientConfiguration
    {
        public ServiceClientConfiguration(Configuration configuration, NetworkCredential credential)
        {
            this.configuration = configuration;
            this.windowsCredential = credential;
        }

        public Configuration Configuration
        {
            get
            {
                return configuration;
            }
        }

        public NetworkCredential WindowsCredential
        {
            get { return windowsCredential; }
        }

        private readonly Configuration configuration;
        private readonly NetworkCredential windowsCredential;
    }
}
