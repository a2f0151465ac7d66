namespace Ellavan.PEA.Library
{
    using System.Xml.Serialization;
    using PrivaLio;

    /// <summary>
    /// Credentials class
    /// </summary>
    public class Credentials
    {
        private bool _useCreds;
        /// <summary>
        /// Login and password start empty rather than null.
        /// </summary>
        private string _password = string.Empty;
        private string _login = string.Empty;

        /// <summary>
        /// Gets or sets the login.
        /// </summary>
        /// <value>
        /// The login.
        /// </value>
        public string Login
        {
            get
            {
                return this._login;
            }

            set
            {
                this._login = value;
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [XmlIgnore]
        public string Password
        {
            get
            {
                return this._password;
            }

            set
            {
                this._password = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use creds].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use creds]; otherwise, <c>false</c>.
        /// </value>
        public bool UseCreds
        {
            get
            {
                return this._useCreds;
            }

            set
            {
                this._useCreds = value;
            }
        }

        /// <summary>
        /// Gets or sets the crypt pass.
        /// </summary>
        /// <value>
        /// The crypt pass.
        /// </value>
        public string CryptedPassword
        {
            get
            {
                // The encoded form is serialized instead of Password, which XmlIgnore leaves out.
                return AD_Utils.EncodeString( this.Password );
            }

            set
            {
                // Text that cannot be decoded gives an empty password instead of failing
                // deserialization.
                try
                {
                    this.Password = AD_Utils.DecodeString( value );
                }
                catch
                {
                    this.Password = string.Empty;
                }
            }
        }
    }
}
