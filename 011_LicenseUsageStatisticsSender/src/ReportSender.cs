/*
 * Posts the XML statistics as a UTF-8 body to a URL read from settings. It falls back to the
 * default URL when the setting is missing, empty or not an absolute URI. Failures are traced and
 * then rethrown to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Diagnostics;

using EllaVan.CommonHelper;

internal sealed class ReportSender
{
    public void SendReport(string xmlStatistic)
    {
        Trace.TraceInformation("The attempt to send the statistics of the use of Ellavan Auditor licenses to '{0}'...", GetServerUrl());

        try
        {
            // The callback accepts a server certificate only when there are no SSL policy errors.
            // Because it is assigned to ServicePointManager, it applies to the whole process, not
            // just this request.
            RemoteCertificateValidationCallback remoteCertificateValidationCallback = (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors) =>
                                                                                      {
                                                                                          return errors == SslPolicyErrors.None;
                                                                                      };

            ServicePointManager.ServerCertificateValidationCallback = remoteCertificateValidationCallback;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetServerUrl());
            byte[] bytes = Encoding.UTF8.GetBytes(xmlStatistic);
            request.ContentType = @"application/xml; charset=utf-8";
            // ContentLength is the UTF-8 byte count, not the string length, so non-ASCII
            // characters are counted correctly.
            request.ContentLength = bytes.Length;
            request.Method = "POST";

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);

                Trace.TraceInformation("The request to send the license usage statistics has been created. Headers: '{0}'", request.Headers);
            }

            // GetResponse throws WebException for error status codes, and the catch below traces
            // and rethrows it.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Trace.TraceInformation("The request is complete. The response from the server is {0}", response.StatusCode);
            }

            Trace.TraceInformation("The statistics of the use of Ellavan Auditor licenses to '{0}' was sent successfully.", GetServerUrl());
        }
        catch (Exception e)
        {
            Trace.TraceError("Failed to send statistics. Details: {0}.", e);
            throw;
        }
    }

    /// <summary>
    /// The setting is reread on every call, so each of the three calls in SendReport queries it
    /// again.
    /// </summary>
    private string GetServerUrl()
    {
        string value;

        if (!ConsoleRegistryAccessor.TryGetValue<string>(StringResolver.bv(-1284993929), out value))
        {
            return ServerAddressHelper.GetDefaultUrl();
        }

        if (string.IsNullOrEmpty(value))
        {
            return ServerAddressHelper.GetDefaultUrl();
        }

        Uri uri;

        // A relative value, such as a bare path, fails this check and the default URL is used
        // instead.
        if (!Uri.TryCreate(value, UriKind.Absolute, out uri))
        {
            return ServerAddressHelper.GetDefaultUrl();
        }

        return value;
    }
}
