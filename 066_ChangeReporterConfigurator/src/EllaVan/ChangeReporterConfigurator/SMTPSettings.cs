/*
 * Settings for sending mail through an SMTP server; string properties default to empty rather than
 * null, while the port and flags start at their type defaults.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public class SMTPSettings
    {
        public string ServerName { get; set; } = string.Empty;
        public int Port { get; set; }
        public string FromAddress { get; set; } = string.Empty;
        public bool UseSmtpAuthChecked { get; set; }
        public string UserName { get; set; } = string.Empty;
        public bool UseSSL { get; set; }
        public bool UseSSLImpliced { get; set; }
        public string UnencryptedUserPassword { get; set; } = string.Empty;
    }
}
