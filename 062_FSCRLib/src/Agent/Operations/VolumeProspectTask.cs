/*
 * Carries the input of a volume prospecting request: the target server, whether the local machine
 * is meant, and the account used to reach a remote server.
 */
using System;
using FSCRLib.ServerAnalysis;
using FSCRLib.VolumeManagement;

namespace FSCRLib.Agent.Operations
{
    [Serializable]
    public class VolumeProspectTask
    {
        private string serverName;
        /// <summary>
        /// When true, VolumesProspecting ignores the server name and credentials and lists the
        /// local volumes directly.
        /// </summary>
        private bool isLocal;
        private string userAccount;
        /// <summary>
        /// This value goes through EllaVanEncription.Decrypt before the NetworkCredential is built,
        /// so it is kept here in encrypted form.
        /// </summary>
        private string userPassword;

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; }
        }

        public string UserAccount
        {
            get { return userAccount; }
            set { userAccount = value; }
        }

        public string UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }

    }
}
