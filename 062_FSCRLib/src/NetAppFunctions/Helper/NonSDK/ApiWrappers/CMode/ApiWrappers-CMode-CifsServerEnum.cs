/*
 * Reads the CIFS server list from the storage system, one page of records per request, and gives
 * each server's NetBIOS name, domain and vserver. Enumerate builds an IterGetMessage, sends it
 * through Connection.WriteRequest and wraps the reply in IterGetResultMessage. It yields that
 * reply's parsed records, then repeats with the reply's next tag until no tag comes back. Because
 * Enumerate is an iterator, nothing is sent until the caller starts enumerating, and a caller that
 * stops early stops further requests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Ellavan.Common.Compression;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    /// <summary>
    /// One entry of the reply's attributes-list; a property stays null when the reply lacks its
    /// element.
    /// </summary>
    public class NaCifsServerConfig
    {
        private string _domain;
        private string _netbiosName;
        private string _vserver;

        public string NetbiosName
        {
            get { return _netbiosName; }
            set { _netbiosName = value; }
        }

        public string VServer
        {
            get { return _vserver; }
            set { _vserver = value; }
        }

        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
    }

    public partial class NaCifsServerEnumerator : BaseWrapper
    {
        private int _batchSize = 100;

        public IEnumerable<NaCifsServerConfig> Enumerate()
        {
            string tag = null;
            IterGetResultMessage message = null;
            while (true)
            {
                // A max of 0 adds no max-records element, so the server picks the page size; the
                // null tag on the first pass starts from the beginning.
                IterGetMessage iterGetMessage = new IterGetMessage(0, tag);

                ResultMessage resultMessage = Connection.WriteRequest(iterGetMessage);
                message = new IterGetResultMessage(resultMessage);

                foreach (NaCifsServerConfig cifsServer in message.CifsServers)
                    yield return cifsServer;

                // The reply's next tag is stored in tag so the next request resumes from it; a
                // null tag means the last page was read.
                if ((tag = message.Tag) != null)
                    continue;
                break;
            }
        }

        internal partial class IterGetResultMessage : ResultMessage
        {
            public string Tag
            {
                get
                {
                    Result.CheckStatus();
                    // An absent next-tag element gives null, but an empty one gives an empty
                    // string, which Enumerate would send back as a tag.
                    return Xml.GetElementsByTagName("netapp:next-tag").Count <= 0
                        ? null
                        : Xml.GetElementsByTagName("netapp:next-tag")[0].InnerText;
                }
            }

            public int RecNum
            {
                get
                {
                    Result.CheckStatus();
                    // Not used by Enumerate; int.Parse throws on non-numeric text, and a missing
                    // element makes the indexer return null.
                    return int.Parse(Xml.GetElementsByTagName("netapp:num-records")[0].InnerText,
                        CultureInfo.InvariantCulture);
                }
            }

            public ICollection<NaCifsServerConfig> CifsServers
            {
                get
                {
                    Result.CheckStatus();
                    try
                    {
                        List<NaCifsServerConfig> retval = new List<NaCifsServerConfig>();
                        // Each child of attributes-list becomes one record; if attributes-list is
                        // absent the indexer returns null and the loop throws, and the catch below
                        // wraps that.
                        foreach (XmlNode cifsServerElement in ResultElement["attributes-list"].ChildNodes)
                        {
                            NaCifsServerConfig serverConfig = new NaCifsServerConfig();
                            if (cifsServerElement["cifs-server"] != null)
                            {
                                serverConfig.NetbiosName = cifsServerElement["cifs-server"].InnerText;
                            }
                            if (cifsServerElement["domain"] != null)
                            {
                                serverConfig.Domain = cifsServerElement["domain"].InnerText;
                            }
                            if (cifsServerElement["vserver"] != null)
                            {
                                serverConfig.VServer = cifsServerElement["vserver"].InnerText;
                            }
                            retval.Add(serverConfig);
                        }
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        // Any parse failure is rethrown together with the result element, so the
                        // caller can inspect the raw reply.
                        throw new ResultElementParseException(ResultElement, ex);
                    }
                }
            }
        }

        internal class IterGetMessage : NaMessage
        {
            /// <summary>
            /// Only the three attributes that CifsServers reads back are requested.
            /// </summary>
            public IterGetMessage(int max, string tag)
            {
                XmlElement opElement = Xml.CreateElement("cifs-server-get-iter");
                XmlElement desElement = Xml.CreateElement("desired-attributes");
                desElement.AppendChild(Xml.CreateElement("cifs-server"));
                desElement.AppendChild(Xml.CreateElement("domain"));
                desElement.AppendChild(Xml.CreateElement("vserver"));

                opElement.AppendChild(desElement);

                if (max > 0)
                {
                    XmlElement element = Xml.CreateElement("max-records");
                    element.InnerText = max.ToString(CultureInfo.InvariantCulture);
                    opElement.AppendChild(element);
                }

                if (tag != null)
                {
                    XmlElement element = Xml.CreateElement("tag");
                    element.InnerText = tag;
                    opElement.AppendChild(element);
                }

                // The operation goes under the request document's netapp element.
                Xml["netapp"].AppendChild(opElement);
            }
        }
    }
}
