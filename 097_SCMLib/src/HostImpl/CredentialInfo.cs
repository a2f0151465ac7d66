using System;
using SCMLib.Impersonation;
using System.Net;
namespace SCMLib.HostImpl
{
	/// <summary>
	/// Contains information about network credentials
	/// </summary>
	sealed class CredentialInfo : IDisposable 
	{
		readonly DateTime logonTime;
		readonly NetworkCredential cred;
		readonly ImpersonationToken token;

		/// <summary>
		/// Constructor
		/// </summary>
		public CredentialInfo(NetworkCredential cred, ImpersonationToken token)
		{
			this.cred = cred;
			this.token = token;
			// Stamped in UTC when the token is handed over, so LogonTime reflects when this entry
			// was created, not when the logon itself happened.
			logonTime = DateTime.UtcNow;
		}

        /// <summary>
        /// Last logon time
        /// </summary>
        public DateTime LogonTime { get { return logonTime; } }

        /// <summary>
		/// Network credentials
		/// </summary>
		public NetworkCredential Credential
		{
			get { return cred; }
		}

		/// <summary>
		/// Impersonation token
		/// </summary>
		internal ImpersonationToken Token
		{
			get { return token; }
		}

		/// <summary>
		/// Releases the acquired impersonation token.
		/// </summary>
		public void Dispose()
		{
			// This instance disposes the token, so it must not be disposed elsewhere while this
			// object is still in use.
			if (token != null) token.Dispose();
		}
	}
}
