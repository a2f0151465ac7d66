/*
 * Downloads an XML document from the URI stored in settings, parses it, and returns the first
 * AppVersion element's value as a Version. A failure in download, parsing or extraction is
 * rethrown as AleException, the exception type that the update notification's retry loop catches.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Logging;
using System.Linq;

internal sealed class UpdateVersionChecker : IVersionProvider
{
    /// <summary>
    /// Read once at construction, so later changes to the setting are not seen by this instance.
    /// </summary>
    private readonly string updateVersionUri;

    public UpdateVersionChecker(ISettings injectedSettings)
    {
        this.updateVersionUri = injectedSettings.UpdateVersionUri;
    }

    public Version GetVersion()
    {
        Logger.Debug("FetchLatestVersion was invoked");

        string xml = DownloadVersionXml();
        XElement data = LoadXml(xml);
        return ExtractVersion(data);
    }

    protected string DownloadVersionXml()
    {
        string resultXml;
        using (WebClient client = new WebClient())
        {
            try
            {
                // Only WebException is wrapped; a null URI, for example, throws
                // ArgumentNullException, which passes through unwrapped.
                resultXml = client.DownloadString(this.updateVersionUri);
            }
            catch (WebException e)
            {
                throw new AleException("Webclient", e);
            }
        }

        return resultXml;
    }

    private static XElement LoadXml(string xml)
    {
        try
        {
            // Prohibiting DTDs and clearing the resolver means a document with a DTD fails to
            // load. That XmlException is a SystemException and becomes an AleException.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), readerSettings))
            {
                return XElement.Load(reader);
            }
        }
        catch (SystemException e)
        {
            throw new AleException("Xml load", e);
        }
    }

    private static Version ExtractVersion(XElement element)
    {
        const string VersionNodeName = "AppVersion";

        // The element is searched at any depth, and the first one in document order wins:
        // <Root><AppVersion>2.3.1</AppVersion></Root> yields 2.3.1. Version.TryParse needs two to
        // four parts, so "3" alone throws AleException.
        var versionElement = element.Descendants(VersionNodeName).FirstOrDefault();
        Version version;
        if (versionElement == null || !Version.TryParse(versionElement.Value, out version))
        {
            throw new AleException("Version check");
        }

        return version;
    }
}
