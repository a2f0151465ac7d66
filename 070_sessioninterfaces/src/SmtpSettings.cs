using System;


namespace sessioninterfaces
{
    /// <summary>
    /// Serialisable SMTP settings. The default port is 25 and string fields start empty, never
    /// null.
    /// </summary>
    public class SmtpSettings
    {
        private bool useAuthentication;
        private string server = string.Empty;
        private string from = string.Empty;
        private int port = 25;
        private string login = string.Empty;
        private string password = string.Empty;
        private bool useSsl;
        private bool useSslImplicit;


        public string Server
        {
            get
            {
                return this.server;
            }
            set
            {
                this.server = value;
            }
        }

        public string From
        {
            get
            {
                return this.from;
            }
            set
            {
                this.from = value;
            }
        }

        public int Port
        {
            get
            {
                return this.port;
            }
            set
            {
                this.port = value;
            }
        }


        public string Login
        {
            get
            {
                return this.login;
            }
            set
            {
                this.login = value;
            }
        }


        /// <summary>
        /// The plain password is left out of XML, so only EncryptedPassword is written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }


        /// <summary>
        /// This is the form that is serialised; the getter encrypts the current password on every
        /// read.
        /// </summary>
        public string EncryptedPassword
        {
            get
            {
                return EllaVanEncription.Encrypt(this.password);
            }
            set
            {
                // A null or empty value leaves the existing password unchanged.
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        // If decryption fails, the exception is swallowed and the previous
                        // password is kept.
                        this.password = EllaVanEncription.Decrypt(value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public bool UseAuthentication
        {
            get
            {
                return this.useAuthentication;
            }
            set
            {
                this.useAuthentication = value;
            }
        }

        /// <summary>
        /// Stored separately from UseSSL; both flags can be set at the same time.
        /// </summary>
        public bool UseSSLImplicit
        {
            get
            {
                return this.useSslImplicit;
            }
            set
            {
                this.useSslImplicit = value;
            }
        }

        public bool UseSSL
        {
            get
            {
                return this.useSsl;
            }
            set
            {
                this.useSsl = value;
            }
        }
    }
}
