namespace PrivaLio
{
    /// <summary>
    /// The SMTP server settings a mail is sent with.
    /// </summary>
    public interface ISMTPSettings
    {
        string SmtpServer { get; set; }

        int SmtpPort { get; set; }

        bool SmtpAuth { get; set; }

        string SmtpUserName { get; set; }

        string SmtpPass { get; set; }

        string SmtpUserFrom { get; set; }

        bool SmtpUseSSL { get; set; }

        bool UseSSLImplicit { get; set; }
    }

    /// <summary>
    /// Plain SMTP settings: port 25, no authentication, no SSL until set.
    /// </summary>
    public class SMTPSettings : ISMTPSettings
    {
        private string m_SmtpServer = string.Empty;
        private int m_SmtpPort = 25;
        private bool m_SmtpAuth;
        private string m_SmtpUserName = string.Empty;
        private string m_SmtpPass = string.Empty;
        private string m_SmtpUserFrom = string.Empty;
        private bool m_SmtpUseSSL;
        private bool m_UseSSLImplicit;

        public string SmtpServer
        {
            get { return m_SmtpServer; }
            set { m_SmtpServer = value; }
        }

        public int SmtpPort
        {
            get { return m_SmtpPort; }
            set { m_SmtpPort = value; }
        }

        public bool SmtpAuth
        {
            get { return m_SmtpAuth; }
            set { m_SmtpAuth = value; }
        }

        public string SmtpUserName
        {
            get { return m_SmtpUserName; }
            set { m_SmtpUserName = value; }
        }

        public string SmtpPass
        {
            get { return m_SmtpPass; }
            set { m_SmtpPass = value; }
        }

        public string SmtpUserFrom
        {
            get { return m_SmtpUserFrom; }
            set { m_SmtpUserFrom = value; }
        }

        public bool SmtpUseSSL
        {
            get { return m_SmtpUseSSL; }
            set { m_SmtpUseSSL = value; }
        }

        public bool UseSSLImplicit
        {
            get { return m_UseSSLImplicit; }
            set { m_UseSSLImplicit = value; }
        }
    }
}
