/*
 * Carries a host address and port as plain settable values, with no checks on either.
 */
namespace SCMLib.Impl
{
    public class SyncOptions
    {
        private string host;
        /// <summary>
        /// Stays 0 until set, and any int is accepted.
        /// </summary>
        private int port;

        public string HostAddress
        {
            get => this.host;
            set => this.host = value;
        }

        public int HostPort
        {
            get => this.port;
            set => this.port = value;
        }
    }
}
