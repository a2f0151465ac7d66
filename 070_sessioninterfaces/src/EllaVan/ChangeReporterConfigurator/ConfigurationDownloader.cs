/*
 * Downloads text or bytes over HTTP, first with the current user's default credentials. If that
 * fails with a qualifying HTTP or authorization error, it tries again through a proxy configured
 * from settings kept in the registry. If the proxy attempt also fails and the caller allows a GUI,
 * a proxy credentials dialog is shown in a loop until a request succeeds or the user cancels.
 * Credentials that work are written back to the registry together with a never-remind flag.
 * Failures inside the proxy fallback are caught and come back to the caller as a null response.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Microsoft.Win32;
using PrivaLio;
using PrivaLio.ProxySettings;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ConfigurationDownloader
    {
        /// <summary>
        /// Plain attempt: any failure, including an HTTP error status, propagates as an exception,
        /// and the body is read as UTF-8 text.
        /// </summary>
        public string Download(string downloadPath)
        {
            HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(downloadPath);
            hwr.Credentials = CredentialCache.DefaultCredentials;
            using (HttpWebResponse resp = (HttpWebResponse)hwr.GetResponse())
            using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public string Download(string downloadPath, object owner, bool isShowGui)
        {
            HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(downloadPath);
            hwr.Credentials = CredentialCache.DefaultCredentials;

            // The plain download runs first, and the proxy fallback runs only from the catch
            // blocks below.
            try
            {
                return Download(downloadPath);
            }
            catch (WebException webEx)
            {
                // ProtocolError covers every HTTP error status the server sent back, so a 404, for
                // example, also takes the proxy route, not only 401, 403 and 407.
                if (webEx.Response != null)
                {
                    HttpWebResponse httpWeb = (HttpWebResponse)webEx.Response;
                    if (webEx.Status == WebExceptionStatus.ProtocolError ||
                        (httpWeb.StatusCode == HttpStatusCode.ProxyAuthenticationRequired ||
                        httpWeb.StatusCode == HttpStatusCode.Unauthorized ||
                        httpWeb.StatusCode == HttpStatusCode.Forbidden))
                    {
                        HttpWebResponse hwrSite = GetResponseFromProxySettings(downloadPath, owner, isShowGui);
                        if (hwrSite != null)
                        {
                            using (var reader = new StreamReader(hwrSite.GetResponseStream(), Encoding.UTF8))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                        else
                        {
                            // Null means the proxy route produced no response. This differs from
                            // the empty string returned when a failure does not qualify for the
                            // fallback.
                            return null;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // A WebException never reaches this block, even when the first catch does not
                // return. Other exceptions are matched on their message text: only those naming
                // these exception kinds trigger the fallback, and all others end in an empty
                // string.
                if (exp.Message.Contains("NotFoundException") ||
                    exp.Message.Contains("UnauthorizedAccessException") ||
                    exp.Message.Contains("ForbiddenException"))
                {
                    using (var reader = new StreamReader(GetResponseFromProxySettings(downloadPath, owner, isShowGui).GetResponseStream(), Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Lets the credentials dialog be shown through Control.Invoke on the thread that owns an
        /// open form.
        /// </summary>
        private delegate DialogResult ShowDialogDelegate(object form);
        private DialogResult ShowDialog(object form)
        {
            return (form as Form).ShowDialog();
        }

        private HttpWebResponse GetResponseFromProxySettings(string downloadPath, object owner, bool isShowGui)
        {
            HttpWebRequest hwrSite = null;
            RegistryKey hive = null;
            // Settings start empty and are filled from the registry only when DB_Utils returns a
            // key. With empty settings, the system proxy and default credentials are used.
            ProxySettings settings = new ProxySettings();
            string userDomen = string.Empty;
            bool neverRemind = false;
            try
            {
                hwrSite = (HttpWebRequest)WebRequest.Create(downloadPath);
                try
                {
                    RegistryKey key = DB_Utils.GetWorkedRegistryKey(string.Empty, string.Empty, false);
                    hive = key;
                    if (hive != null)
                    {
                        settings.LoadFromRegistry();
                        // A missing or unparsable PrxyNeverRemind value leaves neverRemind false,
                        // so the dialog can still be offered.
                        bool.TryParse(
                            hive.GetValue("PrxyNeverRemind") == null ? bool.FalseString : hive.GetValue("PrxyNeverRemind").ToString(),
                            out neverRemind);
                        hive.Close();
                    }

                    if (!string.IsNullOrEmpty(settings.PrxyAddress))
                    {
                        hwrSite.Proxy = new WebProxy(settings.PrxyAddress, settings.PrxyPort);
                    }
                    else
                    {
                        hwrSite.Proxy = WebRequest.GetSystemWebProxy();
                    }
                    // Credentials are set only when the chosen proxy has none, so credentials
                    // already attached to the system proxy are kept.
                    if (hwrSite.Proxy.Credentials == null)
                    {
                        if (!string.IsNullOrEmpty(settings.PrxyUserLogin) &&
                            !string.IsNullOrEmpty(settings.PrxyUserPassword))
                        {
                            userDomen = string.Empty;
                            string[] userDomenArray = settings.PrxyUserLogin.Split(new char[] { '\\' },
                                                                                   StringSplitOptions.RemoveEmptyEntries);
                            if (userDomenArray.Length == 2)
                            {
                                userDomen = userDomenArray[0];
                                settings.PrxyUserLogin = userDomenArray[1];
                            }

                            if (string.IsNullOrEmpty(userDomen))
                            {
                                hwrSite.Proxy.Credentials = new NetworkCredential(settings.PrxyUserLogin,
                                                                                  settings.PrxyUserPassword);
                            }
                            else
                            {
                                hwrSite.Proxy.Credentials = new NetworkCredential(settings.PrxyUserLogin,
                                                                                  settings.PrxyUserPassword,
                                                                                  userDomen);
                            }
                        }
                        else
                        {
                            hwrSite.Proxy.Credentials = CredentialCache.DefaultCredentials;
                        }
                    }
                    // Any failure up to and including this request, such as a proxy rejection,
                    // goes to the catch below rather than to the caller.
                    return (HttpWebResponse)hwrSite.GetResponse();
                }
                catch (Exception)
                {
                    settings.PrxyUserLogin = (!string.IsNullOrEmpty(userDomen) ? userDomen + @"\" : string.Empty) +
                                             settings.PrxyUserLogin;
                    if (string.IsNullOrEmpty(settings.PrxyUserLogin))
                        settings.PrxyUserLogin = Environment.UserDomainName + @"\" + Environment.UserName;
                    // The dialog is offered only when the caller allows a GUI and the user has not
                    // asked never to be reminded. Otherwise the method ends with null.
                    if (isShowGui && !neverRemind)
                    {
                        return GetResponseFromSettings(downloadPath, owner, ref  settings, neverRemind, ref hwrSite);
                    }
                }
            }
            catch (Exception){}
            // Null is returned for every failure that does not reach the dialog, including one
            // from creating the request.
            return null;
        }

        /// <summary>
        /// Both ref parameters are replaced, so the caller ends up with the settings and the
        /// request of the last attempt.
        /// </summary>
        private HttpWebResponse GetResponseFromSettings(string downloadPath, object owner, ref ProxySettings settings,
                                                        bool neverRemind, ref HttpWebRequest hwrSite)
        {
            if (string.IsNullOrEmpty(settings.PrxyUserLogin))
            {
                try
                {
                    settings.PrxyUserLogin = Environment.UserDomainName + @"\" + Environment.UserName;
                }
                catch
                {
                }
            }
            string userDomen = string.Empty;
            ProxyCredentials proxyCred = new ProxyCredentials(settings);
            proxyCred.cbNeverRemind.Checked = neverRemind;
            if (owner != null)
                proxyCred.Owner = owner as Form;
            bool canelAuth = false;
            do
            {
                // Stops without showing the dialog again when its previous result was Cancel.
                if (proxyCred.DialogResult == DialogResult.Cancel)
                {
                    canelAuth = true;
                }
                else if (owner != null)
                {
                    // A Form owner gets a modal dialog directly, and any other owner object is
                    // passed to EMC_Utils.ShowDialogFromConsole. With no owner, the first open
                    // form, if there is one, becomes the owner and shows the dialog on its own
                    // thread through Invoke.
                    if (owner is Form)
                    {
                        canelAuth = proxyCred.ShowDialog() == DialogResult.Cancel;
                    }
                    else
                    {
                        canelAuth = EMC_Utils.ShowDialogFromConsole(proxyCred, owner) == DialogResult.Cancel;
                    }
                }
                else
                {
                    if (Application.OpenForms.Count > 0)
                    {
                        proxyCred.Owner = Application.OpenForms[0];
                        canelAuth =
                            (DialogResult)Application.OpenForms[0].Invoke(new ShowDialogDelegate(ShowDialog), proxyCred)
                            == DialogResult.Cancel;
                    }
                    else
                    {
                        canelAuth = proxyCred.ShowDialog() == DialogResult.Cancel;
                    }
                }
                if (!canelAuth)
                {
                    settings = proxyCred.Settings;
                    // Ticking never remind ends the loop at once. The flag is written under
                    // HKEY_LOCAL_MACHINE and the method returns null without trying the newly
                    // entered credentials.
                    if (proxyCred.cbNeverRemind.Checked)
                    {
                        Registry.LocalMachine.OpenSubKey(ImageResources.VersionRegistryPath(), true).SetValue("PrxyNeverRemind",
                                                                                                       proxyCred.
                                                                                                           cbNeverRemind.
                                                                                                           Checked);
                        break;
                    }
                    try
                    {
                        hwrSite = (HttpWebRequest)WebRequest.Create(downloadPath);
                        // This attempt always uses an explicit proxy built from the dialog's
                        // address and port, and sends credentials only when authorization is
                        // switched on.
                        hwrSite.Proxy = new WebProxy(settings.PrxyAddress, settings.PrxyPort);
                        userDomen = string.Empty;
                        string[] userDomenArray = settings.PrxyUserLogin.Split(new char[] { '\\' },
                                                                               StringSplitOptions.RemoveEmptyEntries);
                        if (userDomenArray.Length == 2)
                        {
                            userDomen = userDomenArray[0];
                            settings.PrxyUserLogin = userDomenArray[1];
                        }
                        if (settings.PrxyUseAuthorization)
                            hwrSite.Proxy.Credentials = new NetworkCredential(settings.PrxyUserLogin,
                                                                                    settings.PrxyUserPassword, userDomen);
                        HttpWebResponse resp = (HttpWebResponse)hwrSite.GetResponse();
                        RegistryKey key = DB_Utils.GetWorkedRegistryKey(string.Empty, string.Empty, false);
                        // Registry write failures are ignored so that a working response is still
                        // returned. The login is joined with its domain before storing, so the
                        // split above handles it the same way on the next run.
                        try
                        {
                            if (!string.IsNullOrEmpty(userDomen))
                            {
                                settings.PrxyUserLogin = string.Format(@"{0}\{1}", userDomen, settings.PrxyUserLogin);
                            }
                            settings.StoreToRegistry();
                            key.SetValue("PrxyNeverRemind", proxyCred.cbNeverRemind.Checked);
                            key.Close();
                        }
                        catch (Exception)
                        {
                        }
                        return resp;
                    }
                    catch
                    {
                        MessageBox.Show("Web proxy authentication has failed.\r\nValid credentials are required, please input them again.", "Error in authentication settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // After a failed attempt the dialog is shown again. Continue jumps to the
                        // loop test, which still holds because the user did not cancel, and skips
                        // the registry write below.
                        continue;
                    }
                }
                // Reached only after a cancel, because every non-cancel path returns, breaks or
                // continues. The checkbox state is still saved before the loop ends.
                try
                {
                    Registry.LocalMachine.OpenSubKey(ImageResources.VersionRegistryPath(), true).SetValue("PrxyNeverRemind", proxyCred.cbNeverRemind.Checked);
                }
                catch
                {
                }

            } while (!canelAuth);
            return null;
        }

        /// <summary>
        /// Starts with a 100-byte buffer that ReadAll grows as needed, and lets any error reach the
        /// caller.
        /// </summary>
        public byte[] DownloadBytes(string downloadPath)
        {
            HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(downloadPath);
            hwr.Credentials = CredentialCache.DefaultCredentials;
            using (HttpWebResponse resp = (HttpWebResponse)hwr.GetResponse())
            {
                return ReadAll(resp.GetResponseStream(), 100);
            }
        }

        public byte[] DownloadBytes(string downloadPath, object owner, bool isShowGui)
        {
            try
            {
                return DownloadBytes(downloadPath);
            }
            catch (WebException webEx)
            {
                // Here the response is checked for null, so a WebException without a response can
                // still take the fallback when its status is ProtocolError.
                HttpWebResponse httpWeb = (HttpWebResponse)webEx.Response;
                if (webEx.Status == WebExceptionStatus.ProtocolError ||
                    (httpWeb != null &&
                    (httpWeb.StatusCode == HttpStatusCode.ProxyAuthenticationRequired ||
                    httpWeb.StatusCode == HttpStatusCode.Unauthorized ||
                    httpWeb.StatusCode == HttpStatusCode.Forbidden)))
                {
                    using (HttpWebResponse hwrSite = GetResponseFromProxySettings(downloadPath, owner, isShowGui))
                    {
                        // A null response from the fallback is returned as null, and a using
                        // statement on a null reference does not throw.
                        if (hwrSite == null)
                            return null;
                        return ReadAll(hwrSite.GetResponseStream(), 100);
                    }
                }
            }
            catch (Exception exp)
            {
                if (exp.Message.Contains("NotFoundException") ||
                    exp.Message.Contains("UnauthorizedAccessException") ||
                    exp.Message.Contains("ForbiddenException"))
                {
                    using (HttpWebResponse resp = GetResponseFromProxySettings(downloadPath, owner, isShowGui))
                        return ReadAll(resp.GetResponseStream(), 100);
                }
            }
            // Null is also the result when the exception does not qualify for the fallback.
            return null;
        }

        public static byte[] ReadAll(Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            // Each Read fills the free tail of the buffer, and read counts the bytes held so far.
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        // A stream of exactly the buffer's length therefore returns the original
                        // array as it is, with no final copy.
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    // Example with initialLength 100 and a 150-byte stream: after 100 bytes the
                    // probe byte is read, the buffer doubles to 200 with read at 101, and the next
                    // Read adds 49. The Read after that returns 0, and the result is trimmed to
                    // 150 bytes.
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }
            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }

        private static readonly string FeaturesSitePath = string.Empty;

        private static readonly string FeaturesSiteValue = "CloudSite";

        public static string GetDownloadFeaturesSitePath()
        {
            string result = string.Empty;
            // Looks up the FeaturesSite setting through DB_Utils, passing CloudSite along. When
            // nothing comes back, FeaturesSitePath is returned instead.
            object finalValue = DB_Utils.GetRegistryDBSetting(string.Empty, "FeaturesSite", FeaturesSiteValue);
            if (finalValue != null)
            {
                result = finalValue.ToString();
            }
            else
                result = FeaturesSitePath;

            return result;
        }
    }
}
