/*
 * Logs in to a web endpoint in two steps and passes the final page body to a callback. A GET
 * carries an authorization header built from the Base64 of the user, a separator and the password.
 * A name and a value are then cut from the reply with a regex and posted back as form content.
 * While this runs, a process-wide certificate callback also accepts certificates for the target
 * host.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Ellavan.Vma.Common.Api
{
    public class AuthorizationServiceConnector
    {
        public void Connect(string item, string user, SecureString password, Action<string> func) 
        {
            var uri = new Uri(item);
            var host = uri.Host;
            // Every request uses this resolved address as its base, so requests for an empty
            // string go straight to it.
            var addr = new Uri(uri, "iPZUxW");
            
            // A certificate passes when it has no policy errors, or when the request is an
            // HttpWebRequest whose host matches the host of item, compared ignoring case.
            RemoteCertificateValidationCallback certHandler = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None ||
                (sender is HttpWebRequest request && string.Equals(request.RequestUri.Host, host, StringComparison.OrdinalIgnoreCase));
            
            try
            {
                // ServicePointManager is global, so this handler affects every request in the
                // process until the finally block removes it.
                ServicePointManager.ServerCertificateValidationCallback += certHandler;
                // Or-ing adds TLS 1.2 to the protocols already enabled, and this change is not
                // undone afterwards.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                
                // Redirects are not followed, so a 3xx reply makes EnsureSuccessStatusCode throw.
                using(var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = false
                })
                using(var client = new HttpClient(handler)
                {
                    BaseAddress = addr
                })
                {
                    client.DefaultRequestHeaders.Add("iyDGy5", "i5RL0X");
                    client.DefaultRequestHeaders.Add("iooLNu", "ilI8mx");
                    client.DefaultRequestHeaders.Add("i6k0nA", "i7Gebj");
                    client.DefaultRequestHeaders.Add("iPsYAn", "iUF4m7");
                    client.DefaultRequestHeaders.Add("ieoS78", addr.ToString());
                    var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + "i5s4YU" + Utils.Convert(password)));
                    client.DefaultRequestHeaders.Add("iTUwq5", "im4Vu9" + auth);
                    // .Result blocks the calling thread until the request finishes.
                    var response = client.GetAsync(string.Empty).Result;
                    response.EnsureSuccessStatusCode();
                    
                    var match = Regex.Match(response.Content.ReadAsStringAsync().Result, "iNPMXj");
                    // The first and second regex groups become the form field's name and value; if
                    // there are fewer groups, the exception message includes the address.
                    if(match.Groups.Count < 2)
                        throw new Exception("i9Yvj3" + addr.ToString());
                    
                    var name = match.Groups[1].Value;
                    var value = match.Groups[2].Value;
                    
                    var content = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        {name, value},
                    });

                    response = client.PostAsync(string.Empty, content).Result;
                    response.EnsureSuccessStatusCode();
                    
                    func(response.Content.ReadAsStringAsync().Result);
                }
            }
            finally
            {
                // Runs on success and on failure, so the callback never stays registered after
                // this method returns.
                ServicePointManager.ServerCertificateValidationCallback -= certHandler;
            }
        }
    }
}
