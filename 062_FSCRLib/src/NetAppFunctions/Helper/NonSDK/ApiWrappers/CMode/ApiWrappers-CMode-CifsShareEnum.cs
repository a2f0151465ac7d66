/*
 * Lists CIFS shares page by page, with each share's name, path and volume. The paging loop is the
 * same as for CIFS servers. Enumerate sends an IterGetMessage carrying the last tag and parses the
 * reply with IterGetResultMessage. It yields the shares from that page and stops once a reply has
 * no next-tag element. Requests go out lazily as the caller enumerates, so each page boundary the
 * caller crosses costs one round trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Ellavan.Common.Compression;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    /// <summary>
    /// Filled from one attributes-list entry; fields the reply omits stay null.
    /// </summary>
    public class NaCifsShareInfo
    {
        private string _path;
        private string _shareName;
        private string _volume;

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        public string ShareName
        {
            get { return _shareName; }
            set { _shareName = value; }
        }
    }

    public partial class NaShareEnumerator : BaseWrapper
    {
        private int _batchSize = 100;

        public IEnumerable<NaCifsShareInfo> Enumerate()
        {
            string tag = null;
            IterGetResultMessage message = null;
            while (true)
            {
                // With 0 no max-records element is sent; tag is null only on the first request.
                IterGetMessage iterGetMessage = new IterGetMessage(0, tag);

                ResultMessage resultMessage = Connection.WriteRequest(iterGetMessage);
                message = new IterGetResultMessage(resultMessage);

                foreach (NaCifsShareInfo cifsServer in message.Shares)
                    yield return cifsServer;

                // The new tag drives the next request; when the reply has no next-tag, enumeration
                // ends.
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
                    // Elements are matched by the prefixed name netapp:next-tag, so a tag under
                    // another prefix would count as absent.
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
                    // Throws if num-records is missing or not a number; Enumerate does not read
                    // it.
                    return int.Parse(Xml.GetElementsByTagName("netapp:num-records")[0].InnerText,
                        CultureInfo.InvariantCulture);
                }
            }

            public ICollection<NaCifsShareInfo> Shares
            {
                get
                {
                    Result.CheckStatus();
                    try
                    {
                        List<NaCifsShareInfo> retval = new List<NaCifsShareInfo>();
                        // A reply without attributes-list makes this loop throw, and the exception
                        // is wrapped below; each child node yields one share.
                        foreach (XmlNode cifsServerElement in ResultElement["attributes-list"].ChildNodes)
                        {
                            NaCifsShareInfo shareInfo = new NaCifsShareInfo();
                            // Each field is checked before reading, so a partial entry still gives
                            // a share with the missing fields null.
                            if (cifsServerElement["path"] != null)
                            {
                                shareInfo.Path = cifsServerElement["path"].InnerText;
                            }
                            if (cifsServerElement["volume"] != null)
                            {
                                shareInfo.Volume = cifsServerElement["volume"].InnerText;
                            }
                            if (cifsServerElement["share-name"] != null)
                            {
                                shareInfo.ShareName = cifsServerElement["share-name"].InnerText;
                            }
                            retval.Add(shareInfo);
                        }
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        // Wrapping keeps the result element with the failure for diagnosis.
                        throw new ResultElementParseException(ResultElement, ex);
                    }
                }
            }
        }

        internal class IterGetMessage : NaMessage
        {
            public IterGetMessage(int max, string tag)
            {
                // The desired attributes match exactly the three fields Shares parses.
                XmlElement opElement = Xml.CreateElement("cifs-share-get-iter");
                XmlElement desElement = Xml.CreateElement("desired-attributes");
                desElement.AppendChild(Xml.CreateElement("share-name")); // share name
                desElement.AppendChild(Xml.CreateElement("path"));  //share path
                desElement.AppendChild(Xml.CreateElement("volume")); // volume name

                opElement.AppendChild(desElement);

                // Only a positive max is sent, so 0 leaves paging to the server.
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

                Xml["netapp"].AppendChild(opElement);
            }
        }
    }
}
