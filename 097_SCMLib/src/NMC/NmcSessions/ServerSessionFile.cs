/*
 * Pairs a server name with a details-file name as a serializable value. Equality and the hash code
 * both depend on the two strings, so entries naming the same server and file compare equal and
 * match in hash-based collections.
 */
using System;
namespace SCMLib.NMC.NmcSessions
{
    /// <summary>
    /// Session file structure
    /// </summary>
    [Serializable]
    public class ServerSessionFile
    {
        private string serverName;
        private string fileName;
        /// <summary>
        /// Initializes a session file entry
        /// </summary>
        /// <param name="serverName">Server name</param>
        /// <param name="fileName">Details file</param>
        public ServerSessionFile(string serverName, string fileName)
        {
            ServerName = serverName;
            FileName = fileName;
        }
        /// <summary>
        /// Server name
        /// </summary>
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }
        /// <summary>
        /// Details file
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        /// <summary>
        /// The static string.Equals is ordinal and case-sensitive, and treats two nulls as equal.
        /// Only the public override calls this, and only after ruling out a null argument.
        /// </summary>
        protected bool Equals(ServerSessionFile other)
        {
            return string.Equals(ServerName, other.ServerName) && string.Equals(FileName, other.FileName);
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact runtime type must match, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ServerSessionFile)obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // A null name contributes 0. Multiplying by 397 before the XOR gives swapped pairs
                // like ("a","b") and ("b","a") different hashes. Unchecked lets the product wrap
                // instead of throwing.
                return ((ServerName != null ? ServerName.GetHashCode() : 0) * 397) ^ (FileName != null ? FileName.GetHashCode() : 0);
            }
        }
    }
}
