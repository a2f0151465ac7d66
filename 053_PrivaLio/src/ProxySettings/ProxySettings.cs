using System;
using System.Diagnostics;
using System.Net;
using System.Xml.Serialization;
using Microsoft.Win32;
namespace PrivaLio.ProxySettings
{
    public class ProxySettings : IProxySettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool useAuthorization;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string proxyAddress = String.Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int proxyPort = 80;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string proxyLogin = String.Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string proxyPassword = String.Empty;

        public bool PrxyUseAuthorization
        {
            get
            {
                return useAuthorization;
            }
            set
            {
                useAuthorization = value;
            }
        }

        public string PrxyAddress
        {
            get
            {
                return proxyAddress;
            }
            set
            {
                proxyAddress = value;
            }
        }

        public int PrxyPort
        {
            get
            {
                return proxyPort;
            }
            set
            {
                proxyPort = value;
            }
        }

        public string PrxyUserLogin
        {
            get
            {
                return proxyLogin;
            }
            set
            {
                proxyLogin = value;
            }
        }

        /// <summary>
        /// Left out of XML serialization; PrxyUserCryptedPassword is serialized in its place, and
        /// its setter restores this value on load.
        /// </summary>
        [XmlIgnore]
        public string PrxyUserPassword
        {
            get
            {
                return proxyPassword;
            }
            set
            {
                proxyPassword = value;
            }
        }

        /// <summary>
        /// The getter passes the current plain password through AD_Utils.EncodeString on every
        /// read. The setter ignores null or empty input and swallows decode failures, so in both
        /// cases the password already held stays unchanged.
        /// </summary>
        public string PrxyUserCryptedPassword
        {
            get
            {
                return AD_Utils.EncodeString(proxyPassword);
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        proxyPassword = AD_Utils.DecodeString(value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public bool StoreToRegistry()
        {
            try
            {
                var key = DB_Utils.GetOrCreateWorkedRegistryKey(String.Empty, String.Empty);

                string domain = String.Empty;
                var tmpUser = PrxyUserLogin.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (tmpUser.Length == 2)
                {
                    domain = tmpUser[0];
                    PrxyUserLogin = tmpUser[1];
                }

                key.SetValue("ProxyLogin", PrxyUserLogin);
                key.SetValue("ProxyAddress", PrxyAddress);
                key.SetValue("ProxyPort", PrxyPort);
                key.SetValue("ProxyPassword", PrxyUserCryptedPassword);
                key.SetValue("ProxyDomain", domain);
                key.SetValue("ProxyAuth", PrxyUseAuthorization);

                key.Close();
                return true;
            }

            catch
            {
                return false;
            }
        }

        public bool LoadFromRegistry()
        {
            try
            {
                // Address, login and password are cleared first, so a missing value or a failure
                // partway through leaves empty strings, not earlier values. Port and the
                // authorization flag are not cleared here.
                PrxyAddress = String.Empty;
                PrxyUserLogin = String.Empty;
                PrxyUserPassword = String.Empty;
                string domain = String.Empty; ;
                var key = DB_Utils.GetWorkedRegistryKey(String.Empty, String.Empty, false);

                PrxyAddress = key.GetValue("ProxyAddress") == null ? string.Empty : key.GetValue("ProxyAddress").ToString();

                var port = key.GetValue("ProxyPort") == null ? null : key.GetValue("ProxyPort").ToString();
                // A missing value falls back to 80. A value that is present but not numeric makes
                // int.Parse throw, and the catch turns that into a false result.
                PrxyPort = int.Parse(port ?? "80");

                bool proxyAuth = false;
                // A missing or empty value is treated as "False", and text that bool.TryParse
                // rejects also leaves proxyAuth false.
                bool.TryParse(String.IsNullOrEmpty(key.GetValue("ProxyAuth") == null ? null : key.GetValue("ProxyAuth").ToString()) ? "False" : key.GetValue("ProxyAuth").ToString(), out proxyAuth);
                PrxyUseAuthorization = proxyAuth;
                PrxyUserLogin = key.GetValue("ProxyLogin") == null ? String.Empty : key.GetValue("ProxyLogin").ToString();
                // Goes through the encoded property so the stored text is decoded into the plain
                // password; an empty stored value leaves the password as cleared above.
                PrxyUserCryptedPassword = key.GetValue("ProxyPassword") == null ? String.Empty : key.GetValue("ProxyPassword").ToString();
                domain = key.GetValue("ProxyDomain") == null ? string.Empty : key.GetValue("ProxyDomain").ToString();
                key.Close();

              if(String.IsNullOrEmpty(domain) == false)
               PrxyUserLogin = String.Format("{0}\\{1}",domain, PrxyUserLogin);

            }
            catch
            {
                return false;
            }
            return true;
        }

        public WebProxy GetProxy()
        {
            // Stays null if the WebProxy constructor throws, because the catch below swallows the
            // exception, so callers can receive null.
            WebProxy proxyObject = null;
            try
            {
                var proxy = new WebProxy(PrxyAddress, PrxyPort);
                proxyObject = proxy;
                if (PrxyUseAuthorization)
                {
                    proxyObject.UseDefaultCredentials = false;
                    if (!String.IsNullOrEmpty(PrxyUserLogin))
                    {
                        if (PrxyUserLogin.Split('\\').Length > 1)
                            proxyObject.Credentials = new NetworkCredential(PrxyUserLogin.Split('\\')[1], PrxyUserPassword, PrxyUserLogin.Split('\\')[0]);
                        else
                            proxyObject.Credentials = new NetworkCredential(PrxyUserLogin, PrxyUserPassword, String.Empty);
                    }
                    else
                        proxyObject.Credentials = new NetworkCredential(PrxyUserLogin, PrxyUserPassword, String.Empty);
                }
                else
                    proxyObject.UseDefaultCredentials = true;

            }
            catch { }
            return proxyObject;
        }


    }
}
