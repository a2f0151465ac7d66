/*
 * Signs in to a REST service through a redirect-based login flow and then hands the signed-in
 * HttpClient to callers. Connect builds one HttpClient with redirects turned off and polls a
 * login-settings endpoint until it answers 302. It then follows the redirect chain by hand, posts
 * the user's Base64 credentials and then the tokens scraped from the returned HTML form, and
 * finally requests a session token that becomes a default header. Execute runs Connect lazily and
 * passes the shared client to a caller's action, while Disconnect logs out. The nested DTO classes
 * describe JSON payloads, one of which lists linked servers.
 */
namespace Ellavan.Vma.Common.Api
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Http;
    using System.Net.Security;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Web.Script.Serialization;
    using Ellavan.Common.Logger.Client;
    using Ellavan.Vma.Common.Logging;

    /// <summary>
    /// Holds one login session per instance; the HttpClient built in Connect keeps its handler's
    /// cookies and the added default headers for every later call made through Execute.
    /// </summary>
    public class WebApiConnector
    {
        /// <summary>
        /// Filled only when a linked server matching targetServerUID is found during Connect;
        /// otherwise it stays null.
        /// </summary>
        private string sessionKey;
        private string serverName;
        /// <summary>
        /// Set only after every login step succeeds, so Connect returns early on repeat calls and
        /// Disconnect acts only on a live session.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Once true it stays true, and Execute refuses all further calls with the stored message
        /// instead of retrying.
        /// </summary>
        private bool isConnectRequestFailed;
        private string connectRequestErrorText;

        private HttpClient httpClient;
        private HttpClientHandler handler;

        private string server;
        private string targetServerUID;
        private string user;
        private SecureString password;
        private int retryCount;
        private CancellationToken cancellationToken;

        /// <summary>
        /// Kept in a field so the same delegate instance can later be removed from the process-wide
        /// ServicePointManager callback list.
        /// </summary>
        private RemoteCertificateValidationCallback eventHandler;

        public WebApiConnector(string server, string targetServerUID, string user, SecureString password, int retryCount, CancellationToken cancellationToken)
        {

            // Accepts a server certificate only when the TLS stack reported no policy errors.
            eventHandler = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            this.server = server;
            this.targetServerUID = targetServerUID;
            this.user = user;
            this.password = password;
            this.retryCount = retryCount;
            this.cancellationToken = cancellationToken;
        }

        public string SessionKey => this.sessionKey;

        private void SetSessionKey(string sessionKey)
        {
            this.sessionKey = sessionKey;
        }

        public string ServerName => this.serverName;

        private void SetServerName(string serverName)
        {
            this.serverName = serverName;
        }

        /// <summary>
        /// Runs the whole sign-in sequence synchronously by blocking on each task's Result; any
        /// failure is traced, recorded for Execute and rethrown.
        /// </summary>
        public void Connect()
        {
            if (this.isConnected)
            {
                return;
            }

            HttpResponseMessage rm = null;
            try
            {
                Uri uri = new Uri(new Uri(this.server), "api/Authentication/GetSessionKey");
                // ServicePointManager settings are process-wide, so this callback affects every
                // connection in the process until it is removed, either in the finally block on
                // failure or in Disconnect.
                ServicePointManager.ServerCertificateValidationCallback += eventHandler;
                // OR-ing the flag adds TLS 1.2 while keeping whatever protocols were already
                // enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                this.handler = new HttpClientHandler();
                // Automatic redirects are off so each 302 comes back to this code, which needs its
                // Location header to decide the next step.
                this.handler.AllowAutoRedirect = false;
                this.httpClient = new HttpClient(this.handler);
                string debugText = $"Attempt to connect to the REST service: {uri}";
                TraceHelper.TraceDebug(debugText);

                // Relative request paths used below are resolved against this address by the usual
                // URI rules.
                this.httpClient.BaseAddress = uri;
                this.httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
                this.httpClient.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
                this.httpClient.DefaultRequestHeaders.Add("X-Custom-Header", "none");
                this.httpClient.DefaultRequestHeaders.Add("Origin", uri.ToString());
                this.httpClient.DefaultRequestHeaders.Add("VAT-Host-Name", "VMA");

                // The loop makes at most retryCount + 1 attempts; r counts down and the final
                // attempt at r = 0 throws instead of waiting.
                int r = this.retryCount;
                while (r >= 0)
                {
                    rm = this.httpClient.GetAsync("api/Authentication/LoginSettings").Result;
                    if (rm.StatusCode == HttpStatusCode.Found)
                    {
                        break;
                    }
                    if (r >= 1)
                    {
                        // The wait grows as r falls: with retryCount 3 the waits are 600000 / 3 =
                        // 200000 ms, then 300000 ms, then 600000 ms. The trace shows whole
                        // minutes, so the first is logged as 3.
                        int timeoutInMs = 1000 * 60 * 10 / r;
                        Trace.TraceInformation($"Wait {timeoutInMs / 1000 / 60} min");
                        // Waiting on the token's handle lets a cancellation end the wait early;
                        // the check right after turns that into an OperationCanceledException.
                        if (cancellationToken.WaitHandle != null)
                            cancellationToken.WaitHandle.WaitOne(timeoutInMs);
                        else
                            Thread.Sleep(timeoutInMs);

                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    else
                    {
                        throw new Exception($"Attempt {this.retryCount + 1} to connect to {uri} has failed. Response status code: {rm.StatusCode}");
                    }
                    r--;
                }

                // Получаем редирект (куда в LDAP идти аутентифицироваться)
                Uri ldapUri = null;
                // Пройти 302 для получения следующего редиректа
                HashSet<string> visited = new HashSet<string>();
                // Each hop is made absolute and recorded, so revisiting any URL throws rather than
                // looping forever. The walk stops at the first Location whose query mentions
                // loginSettings, and a non-302 answer ends the loop and fails the check below.
                while (rm.StatusCode == HttpStatusCode.Found)
                {
                    ldapUri = rm.Headers.Location;
                    if (!ldapUri.IsAbsoluteUri)
                        ldapUri = new Uri(uri, ldapUri.OriginalString);
                    if (!visited.Add(ldapUri.ToString()))
                        throw new Exception($"Redirect loop detected: {ldapUri}");
                    if (ldapUri.Query.Contains("loginSettings"))
                        break;
                    rm = this.httpClient.GetAsync(ldapUri).Result;
                }

                if (rm.StatusCode != HttpStatusCode.Found)
                    throw new Exception($"Последний редирект\r\n {ldapUri} \r\nпредусморел авторизацию вместо {rm.StatusCode}");

                // The credential is Base64 of UTF-8 "user:password", with the password turned into
                // text by Utils.Convert; for user "a" and password "b" this gives "YTpi".
                string userName = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.user + ":" + Utils.Convert(this.password)));
                FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "loginData", "{\"UserName\":\"" + userName }
                });


                // The target of the last 302 is where the credentials are posted.
                Uri foundPageUri = rm.Headers.Location;
                if (!foundPageUri.IsAbsoluteUri)
                    foundPageUri = new Uri(uri, foundPageUri.OriginalString);
                TraceHelper.TraceDebug($"Response is {HttpStatusCode.Found} with location to {foundPageUri}");

                // When the redirect leaves the service's host, a short-lived client without
                // redirects posts there and is disposed at once, so this request carries none of
                // the main client's default headers or cookies.
                if (!foundPageUri.Host.Equals(uri.Host))
                {
                    using (var httpClientHandler = new HttpClientHandler
                    {
                        AllowAutoRedirect = false
                    }
                    )
                    {
                        using (var httpClient = new HttpClient(httpClientHandler)
                        {
                            BaseAddress = foundPageUri
                        }
                        )
                        {
                            rm = httpClient.PostAsync(string.Empty, content).Result;
                        }
                    }
                }
                else
                {
                    rm = this.httpClient.PostAsync(foundPageUri, content).Result;
                }

                // Anything other than a 2xx answer ends the login here with an
                // HttpRequestException.
                rm.EnsureSuccessStatusCode();

                // 3. Получение страницы с формой аутентификации LDAP, парсим в ней данные для последующей отправки формы
                var htmlResult = rm.Content.ReadAsStringAsync().Result;
                TraceHelper.TraceDebug("Login Page result: " + htmlResult);

                // Takes the form's action attribute as the next post target; if the pattern does
                // not match, Groups[1].Value is an empty string.
                var logonPageResult = System.Text.RegularExpressions.Regex.Match(htmlResult, "form method=\"post\" action=\"(.+?)\"").Groups[1].Value;
                TraceHelper.TraceDebug("logonPageResult from Action : " + logonPageResult);

                // небольшая чистка дабы совпали имена полей
                htmlResult = htmlResult.Replace("username=\"\"", string.Empty).Replace("login={0}", string.Empty);
                // The token1 pattern needs at least one character, whereas the token2 pattern
                // below also accepts an empty value, which is then left out of the form.
                var token1 = System.Text.RegularExpressions.Regex.Match(htmlResult, "id=\"token1\" name=\"token1\" value=\"(.+?)\"").Groups[1].Value;
                TraceHelper.TraceDebug("TOKEN1: " + token1 + ".");
                var loginData = new Dictionary<string, string>
                { { "token1", token1 } };

                var token2 = System.Text.RegularExpressions.Regex.Match(htmlResult, "id=\"token2\" name=\"token2\" value=\"(.*?)\"").Groups[1].Value;
                if (!string.IsNullOrEmpty(token2))
                {
                    TraceHelper.TraceDebug("TOKEN2: " + token2 + ".");
                    loginData.Add("token2", token2);
                }
                
                content = new FormUrlEncodedContent(loginData);

                // 4. Отправляем форму и получаем 302 перенаправление в случае успеха
                rm = this.httpClient.PostAsync(logonPageResult, content).Result;
                // Both 302 and 200 count as a successful form post here.
                if (rm.StatusCode != HttpStatusCode.Found && rm.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception($"Последний редирект\r\n {logonPageResult} \r\nпредусморел авторизацию вместо {rm.StatusCode}");
                }

                // Запрос /issueToken
                this.httpClient.DefaultRequestHeaders.Remove("Accept");
                this.httpClient.DefaultRequestHeaders.Add("Accept", "application/json, text/javascript, */*; q=0.01");
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, "api/Profile/IssueToken");
                rm = this.httpClient.SendAsync(requestMessage).Result;

                rm.EnsureSuccessStatusCode();

                string str = rm.Content.ReadAsStringAsync().Result;
                JavaScriptSerializer serializer = new JavaScriptSerializer();

                var json = serializer.DeserializeObject(str) as Dictionary<string, object>;
                // The key goes only into the default headers; the SessionKey and ServerName
                // properties are set solely from the linked-server lookup below.
                var sessionKey = json["SessionKey"] as string;
                this.httpClient.DefaultRequestHeaders.Add("SessionKey", sessionKey);

                // The linked-server step is optional: any failure inside it is only traced as a
                // warning, and Connect still completes.
                if (this.targetServerUID != null)
                {
                    try
                    {
                        requestMessage = new HttpRequestMessage(HttpMethod.Get, "api/Profile/LinkedServersInfo");
                        rm = this.httpClient.SendAsync(requestMessage).Result;

                        rm.EnsureSuccessStatusCode();

                        // JavaScriptSerializer turns each element of the object arrays into a
                        // Dictionary<string, object>, which the casts below rely on.
                        var serversInfos = serializer.Deserialize<DTO.ServersInfos>(rm.Content.ReadAsStringAsync().Result);

                        if (serversInfos != null && serversInfos.ServersInfo != null)
                        {
                            // Only the first entry whose ServerUID equals targetServerUID is used.
                            var server = serversInfos.ServersInfo.Where(this.IsTargetServer).FirstOrDefault();
                            if (server != null)
                            {
                                this.SetServerName((server as Dictionary<string, object>)["ServerHostName"] as string);
                                this.SetSessionKey((server as Dictionary<string, object>)["ServerSessionKey"] as string);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("Unable to use linked server: " + ex.Message);
                    }

                }

                // Marking the connection here is what makes the finally block keep the certificate
                // callback registered.
                this.isConnected = true;

                Trace.TraceInformation($"REST service connection URI: {this.httpClient.BaseAddress}");
            }
            catch (Exception ex)
            {
                string errorText = $"{ex}";
                // In debug logging mode the request and the response body are appended to the
                // exception text.
                if (Logger.IsDebug() && rm != null)
                {
                    errorText += $"; Response: {rm.RequestMessage}";
                    errorText += $"; Content: {rm.Content?.ReadAsStringAsync().Result}";
                }

                Trace.TraceWarning(errorText);

                this.isConnectRequestFailed = true;
                // Only the message is kept, and Execute repeats it in its own exception.
                this.connectRequestErrorText = ex.Message;
                throw;
            }
            finally
            {
                // The callback is removed on every failed attempt; on success it stays until
                // Disconnect.
                if (!this.isConnected)
                    ServicePointManager.ServerCertificateValidationCallback -= eventHandler;
            }
        }

        /// <summary>
        /// Connects on first use and then gives the shared, signed-in client to the action; with a
        /// null action it only ensures the connection.
        /// </summary>
        public void Execute(Action<HttpClient> func = null)
        {
            if (this.isConnectRequestFailed)
            {
                throw new Exception($"Unable to get Restful API Service response (request failed {this.connectRequestErrorText})");
            }

            this.Connect();
            func?.Invoke(this.httpClient);
        }

        /// <summary>
        /// Logs out of the service and then of the redirect target it points to. The flag is
        /// cleared first, so a later Connect starts a full new sign-in even if logout fails.
        /// </summary>
        public void Disconnect()
        {
            HttpResponseMessage rm;
            if (this.isConnected)
            {
                this.isConnected = false;
                try
                {
                    rm = this.httpClient.GetAsync("api/Authentication/Logout").Result;
                    if (rm.StatusCode == HttpStatusCode.Found)
                    {
                        var ldapUri = rm.Headers.Location;
                        if (!ldapUri.IsAbsoluteUri)
                            ldapUri = new Uri(this.httpClient.BaseAddress, ldapUri.OriginalString);

                        // A logout redirect to another host is followed with a throwaway client,
                        // as in Connect, so the main client's headers are not sent there.
                        if (!ldapUri.Host.Equals(this.httpClient.BaseAddress.Host))
                        {
                            using (var httpClientHandler = new HttpClientHandler
                            {
                                AllowAutoRedirect = false
                            }
                            )
                            {
                                using (var httpClient = new HttpClient(httpClientHandler)
                                {
                                    BaseAddress = ldapUri
                                }
                                )
                                {
                                    rm = httpClient.GetAsync(string.Empty).Result;
                                }
                            }
                        }
                        else
                        {
                            rm = this.httpClient.GetAsync(ldapUri).Result;
                        }


                        if (rm.StatusCode == HttpStatusCode.Found)
                        {
                            var ecxgredirectUri = rm.Headers.Location.ToString();
                            // Rewrites the next redirect's login path into a logout path on the
                            // same server and sends that request through the main client.
                            ecxgredirectUri = ecxgredirectUri.Replace("/Login?ReturnUrl=%2F", "/logout?redirect_uri=");
                            this.httpClient.GetAsync(ecxgredirectUri);
                        }
                        // else, unable to log off but try to go further
                    }
                }
                catch (Exception ex)
                {
                    // Logout errors are swallowed after tracing; only on this path are the handler
                    // and client disposed.
                    Trace.TraceInformation("Unable to log off: " + ex.Message);
                    this.handler?.Dispose();
                    this.httpClient?.Dispose();
                }
                finally
                {
                    // Always unregisters the certificate callback added in Connect, whether logout
                    // succeeded or not.
                    ServicePointManager.ServerCertificateValidationCallback -= eventHandler;

                }
            }
        }

        /// <summary>
        /// Copies Set-Cookie headers into the handler's container. Name and value come from the
        /// text before the first semicolon, and the value of the second segment, whatever attribute
        /// it is, becomes the path. For "a=b; path=/x" this gives cookie a=b with path /x, while a
        /// segment without "=" is skipped.
        /// </summary>
        private void ProcessResponseCookies(HttpResponseMessage responseMessage, HttpClientHandler httpHandler, string domain)
        {
            if (responseMessage.Headers.TryGetValues("Set-Cookie", out var setCookies))
            {
                foreach (var setCookie in setCookies)
                {
                    var cookieParts = setCookie.Split(';');
                    var nameValue = cookieParts[0].Split('=');
                    if (nameValue.Length > 1)
                    {
                        var cookie = new Cookie(nameValue[0], nameValue[1])
                        {
                            Domain = domain ?? string.Empty
                        };

                        if (cookieParts.Length > 1)
                        {
                            var pathValue = cookieParts[1].Split('=');
                            if (pathValue.Length > 1)
                            {
                                cookie.Path = pathValue[1];
                            }
                        }

                        httpHandler.CookieContainer.Add(cookie);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the configured UID with the entry's ServerUID through string.Equals(object), so
        /// a missing or non-string value counts as no match, while an absent key throws.
        /// </summary>
        private bool IsTargetServer(object item)
        {
            return this.targetServerUID.Equals((item as Dictionary<string, object>)["ServerUID"]);
        }

        // Forwarding DTOs

        public static class DTO
        {
            public class Domain
            {
                public string DomainType { get; set; }
                public string Name { get; set; }
                public bool LinkAccountWithUPN { get; set; }
                public string Alias { get; set; }
                public string Type { get; set; }
                public string FriendlyName { get; set; }
                public bool MachineAccount { get; set; }
                public bool SiteAffinityEnabled { get; set; }
                public bool DirectGroupsSearchEnabled { get; set; }
                public bool BaseDnForNestedGroupsEnabled { get; set; }
            }

            [DebuggerDisplay("{Principal}: {Role}, IsGroup {IsGroup}")]
            public class Permission
            {
                public string Principal { get; set; }
                public bool IsGroup { get; set; }
                public string Role { get; set; }
                public string RoleId { get; set; }
                public bool IsGlobal { get; set; }
                public bool PropagateToChildren { get; set; }
                public bool IsDefinedOnCurrentObject { get; set; }
            }

            public class PermissionData
            {
                public string ID { get; set; }
                public Permission[] PermissionViewData { get; set; }
            }

            [DebuggerDisplay("Name: {Name}, Domain: {Domain}")]
            public class Principal
            {
                public string Name { get; set; }
                public string Domain { get; set; }
                public bool Disabled { get; set; }
                public bool Locked { get; set; }
                public bool EditOwnDetails { get; set; }
                public PrincipalDetails Details { get; set; }
            }

            public class PrincipalDetails
            {
                public string Description { get; set; }
                public string FirstName { get; set; }
                public string LastName { get; set; }
                public string Upn { get; set; }
                public string Email { get; set; }
            }

            public class Principals
            {
                public Principal[] Users { get; set; }
                public Principal[] Groups { get; set; }
            }

            /// <summary>
            /// ServersInfo holds the entries searched for the target server during Connect.
            /// </summary>
            public class ServersInfos
            {
                public object[] LinkedServersInfo { get; set; }
                public object[] ServersInfo { get; set; }
            }

            public class UserSession
            {
                private string UserName { get; set; }
                private string Domain { get; set; }
                private string caption { get; set; }
                private string SessionKey { get; set; }
            }
        }

    }

}
