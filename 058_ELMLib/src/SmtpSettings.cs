/*
 * Holds mail delivery settings shaped for XML serialization. The plain password is kept out of the
 * XML and is carried instead by EncryptedPassword, which encrypts on read and decrypts on write.
 * The defaults are port 25, no SSL, no authentication, empty strings and an empty recipient list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;
using sessioninterfaces;

namespace ELMLib
{

    public class SmtpSettings
    {
        bool use_ssl = false;
        bool use_ssl_implicit = false;
        bool use_auth = false;
        List<string> emails = new List<string>();
        string from = String.Empty;
        string login = String.Empty;
        string password = String.Empty;
        int port = 25;
        string server = String.Empty;

        public SmtpSettings()
        {
        }

        public List<string> Emails
        {
            get { return emails; }
            set { emails = value; }
        }

        public string Server
        {
            get { return server; }
            set { server = value; }
        }


        public string From
        {
            get { return from; }
            set { from = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public string Login
        {
            get { return login; }
            set { login = value; }
        }

        /// <summary>
        /// Excluded from XML; the password reaches the file only through EncryptedPassword.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        //serialized to xml
        public string EncryptedPassword
        {
            // Each read encrypts the current plain password again.
            get { return EllaVanEncription.Encrypt(password); }
            set
            {
                // Null or empty input leaves the current password unchanged.
                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        // Triple DES is tried first; if that throws, the single-argument Decrypt
                        // overload is tried next.
                        this.password = EllaVanEncription.Decrypt(value, EllaVanEncryptionAlgorithmTypes.TripleDES);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            this.password = EllaVanEncription.Decrypt(value);
                        }
                        catch (Exception x)
                        {
                            // When both attempts fail, the error is only traced and the password
                            // keeps its previous value, so deserialization goes on without it.
                            var errorStr = x.ToString();
                            Trace.TraceError(errorStr);
                        }
                    }
                }
            }
        }

        public bool UseAuthentication
        {
            get { return use_auth; }
            set { use_auth = value; }
        }

        public bool UseSSLImplicit
        {
            get { return use_ssl_implicit; }
            set { use_ssl_implicit = value; }
        }

        public bool UseSSL
        {
            get { return use_ssl; }
            set { use_ssl = value; }
        }
    }
}
