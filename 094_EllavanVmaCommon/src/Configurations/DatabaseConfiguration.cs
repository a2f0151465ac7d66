using System.Security;

namespace Ellavan.Vma.Common.Configurations
{
    /// <summary>
    /// Represents database parameters during update
    /// </summary>
    public class DatabaseConfiguration
    {
        /// <summary>
        /// Enable/Disable database save
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Use windows authentication
        /// </summary>
        public bool WindowsAuthentication { get; set; }

        /// <summary>
        /// Database name
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// SQL server instance, name or address
        /// </summary>
        public string SqlServerInstance { get; set; }

        /// <summary>
        /// User name, used if <see cref="WindowsAuthentication"/> is false
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password, used if <see cref="WindowsAuthentication"/> is false
        /// </summary>
        public SecureString Password { get; set; }
    }
}
