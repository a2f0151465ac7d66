/*
 * Holds the address, port, transport, credentials and auth mode used by IsiConnection. The
 * defaults are HTTPS, port 8080 and session auth. GetParameters fills host, port and transport
 * from an absolute system zone URL and keeps the defaults for anything it cannot read. Clone makes
 * a shallow copy, so copies share the same NetworkCredential instance.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.Net;
    using sessioninterfaces.ComputerCollectionTypes;

    public class IsiConnectionParameters : ICloneable
    {
        private NetworkCredential m_c;
        private string m_server;
        private IsiTransportType m_t = IsiTransportType.Https;
        private int m_p = 8080;
        private IsiAuthType m_authType = IsiAuthType.Session;

        public IsiConnectionParameters()
        {
        }

        public static IsiConnectionParameters GetParameters(IsilonFileServerSource ifss, NetworkCredential nc)
        {
            var config =
                new IsiConnectionParameters();

            config.m_c = nc;

            Uri su = null;

            // If the URL does not parse as absolute, Server stays null and port 8080 and HTTPS
            // remain.
            if (Uri.TryCreate(ifss.SystemZoneURL, UriKind.Absolute, out su))
            {
                config.Port = su.Port;
                config.Server = su.Host;

                // Schemes other than http or https keep the HTTPS default.
                if (StringComparer.OrdinalIgnoreCase.Equals(su.Scheme, Uri.UriSchemeHttp))
                    config.Transport = IsiTransportType.Http;

                else if (StringComparer.OrdinalIgnoreCase.Equals(su.Scheme, Uri.UriSchemeHttps))
                    config.Transport = IsiTransportType.Https;
            }

            return config;
        }

        public NetworkCredential Credentials
        {
            get
            {
                var x = this;

                return x.m_c;
            }
            set
            {
                m_c = value;
            }
        }

        public string Server
        {
            get
            {
                var x = this;

                return x.m_server;
            }
            set
            {
                m_server = value;
            }
        }

        public IsiTransportType Transport
        {
            get
            {
                var x = this;

                return x.m_t;
            }
            set
            {
                m_t = value;
            }
        }

        public int Port
        {
            get
            {
                var x = this;

                return x.m_p;
            }
            set
            {
                m_p = value;
            }
        }

        public IsiAuthType AuthType
        {
            get
            {
                var c = this;

                return c.m_authType;
            }
            set
            {
                m_authType = value;
            }
        }

        /// <summary>
        /// Shallow copy: value fields are copied, but the credential object is shared with the
        /// original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
