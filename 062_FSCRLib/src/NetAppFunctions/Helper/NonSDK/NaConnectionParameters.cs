/*
 * Holds the server, vfiler, transport and credentials used by NaConnection, and builds them from a
 * file-server source record. GetParameters chooses the credentials first. It then either connects
 * to the first other filer in the source's list and resolves ServerName there as a vfiler IP, or
 * connects directly to the management or server name. Transport is chosen last, because automatic
 * detection needs the server and credentials already set.
 */
using System;
using System.Net;
using Ellavan.PELVEVO.SessionInterfaces;
using v = FSCRLib.NetAppFunctions.Helper.NonSdk.yk;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
    public class NaConnectionParameters : ICloneable
    {

        private NetworkCredential credentials;

        private string server;

        private string vfilerName;

        private NaTransportType transport;

        /// <summary>
        /// Gets or sets network credentials to be used to authenticate the request.
        /// </summary>
        public NetworkCredential Credentials
        {
            get { return this.credentials; }
            set { this.credentials = value; }
        }
        /// <summary>
        /// Gets or sets the server name, e.g., an IP address or domain name.
        /// </summary>
        public string Server
        {
            get { return this.server; }
            set { this.server = value; }
        }

        /// <summary>
        /// Gets or sets the vfiler name, e.g., vfiler1
        /// </summary>
        public string VFilerName
        {
            get { return this.vfilerName; }
            set { this.vfilerName = value; }
        }

        /// <summary>
        /// Gets or sets the transport type, e.g., HTTPS.
        /// </summary>
        public NaTransportType Transport
        {
            get { return this.transport; }
            set { this.transport = value; }
        }
        /// <summary>
        /// Prefers MgmtServerName when it is non-empty; for example, a null or empty MgmtServerName
        /// returns ServerName.
        /// </summary>
        public static string GetServerName(ComputerCollectionTypes.NetAppFileServerSource nafss)
        {
            return string.IsNullOrEmpty(nafss.MgmtServerName) ? nafss.ServerName : nafss.MgmtServerName;
        }

        public static NaConnectionParameters GetParameters(ComputerCollectionTypes.NetAppFileServerSource nafss, NetworkCredential nc)
        {
            var naConnectionParameters = new NaConnectionParameters();
            // Custom credentials use the source's login with its decrypted password; otherwise the
            // caller's credential object is used as is.
            if (nafss.UseCustomCredentials)
                naConnectionParameters.Credentials = new NetworkCredential(nafss.Login, EllaVanEncription.Decrypt(nafss.Password));
            else
                naConnectionParameters.credentials = nc;

            // These removals change the caller's NetAppFilerList itself, not a copy. What remains
            // are the other filers that may host ServerName.
            nafss.NetAppFilerList.Remove(nafss.ServerName);
            nafss.NetAppFilerList.Remove(string.Empty);
            // Example: if the list holds another filer beside ServerName, that filer becomes
            // Server, and ServerName must be an IP address matching one of its vfilers.
            if (nafss.NetAppFilerList.Count > 0)
            {
                naConnectionParameters.Server = nafss.NetAppFilerList[0];
                var naVFilerEnumerator = new ApiWrappers.NaVFilerEnumerator(naConnectionParameters);
                // IPAddress.Parse throws if ServerName is not an IP address.
                var avFilerInfo = naVFilerEnumerator.FindVFilerByIP(IPAddress.Parse(nafss.ServerName));

                if (avFilerInfo != null)
                    naConnectionParameters.VFilerName = avFilerInfo.Name;
                else
                    throw new NaException(Properties.Resources.WrongVfilerSpecified);
            }
            else
                naConnectionParameters.Server = GetServerName(nafss);
            // If ConType matches none of the three cases, Transport keeps its default value.
            if (nafss.ConType == ComputerCollectionTypes.NetAppFileServerSource.ConnectionType.Http)
                naConnectionParameters.Transport = NaTransportType.Http;
            else if (nafss.ConType == ComputerCollectionTypes.NetAppFileServerSource.ConnectionType.Https)
                naConnectionParameters.Transport = NaTransportType.Https;
            else if (nafss.ConType == ComputerCollectionTypes.NetAppFileServerSource.ConnectionType.Automatic)
                naConnectionParameters.Transport = Common.NaVerificator.DetectTransportType(naConnectionParameters.server, naConnectionParameters.credentials);
            return naConnectionParameters;
        }

        #region Public Methods

        /// <summary>
        /// Clones this parameters object.
        /// </summary>
        /// <returns>A copy of this connection parameters.</returns>
        public object Clone()
        {
            // A shallow copy, so the clone shares the same NetworkCredential instance.
            return MemberwiseClone();
        }

        #endregion //Public Methods
    }
}
