/*
 * Pages through the volume list of a cluster and turns each page of the XML reply into
 * NaVolumeIdAttributes objects. IdAttributes drives the loop. It builds an IterGetMessage, sends
 * it over Connection and wraps the reply in IterGetResultMessage. It then yields that page's
 * records and reads the next-tag to decide whether to ask again. The tag from each reply is the
 * only state carried between requests, and it is read from the same reply whose records were just
 * yielded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ElementNames = FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Constants.CMode.ElementNames;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    internal class NaVolumeEnumerator : BaseWrapper
    {
        /// <summary>
        /// Lazy iterator: a request is sent only when the caller moves past the previous page's
        /// records. Stopping early sends no further requests, and enumerating again starts over
        /// from the first page.
        /// </summary>
        public IEnumerable<NaVolumeIdAttributes> IdAttributes
        {
            get
            {
                // A null tag means the first request carries no tag element, which asks for the
                // first page.
                string tag = null;
                do
                {
                    // Passing 0 leaves out the maximum-records element, so the request sets no
                    // page size of its own.
                    var request = new IterGetMessage(0, tag);
                    var result = Connection.WriteRequest(request);

                    var response = new IterGetResultMessage(result);
                    foreach (var volumeIdData in response.VolumeIdData)
                    {
                        yield return volumeIdData;
                    }
                    // Example with two pages: the first request has no tag, and the second carries
                    // the first reply's next-tag. The loop stops when the second reply has no
                    // next-tag and Tag returns null.
                    tag = response.Tag;
                }
                while (tag != null);
            }
        }

        /// <summary>
        /// Represents an Ontap API request to getting volume information
        /// </summary>
        internal class IterGetMessage : NaMessage
        {
            /// <summary>
            /// Initializes a new instance of the volume-iter-get request class
            /// </summary>
            /// <param name="maxRecords">Number of records to retrieve</param>
            /// <param name="tag">Tag to be associated with the call</param>
            public IterGetMessage(int maxRecords, string tag)
            {
                // Builds volume-get-iter with a desired-attributes block that lists four volume-id
                // fields, so the reply is limited to those fields for each volume.
                XmlElement volumeIdInfoNode = Xml.CreateElement(ElementNames.VolumeGetIter);
                XmlElement desiredAttrsNode = Xml.CreateElement(ElementNames.DesiredAttributes);
                XmlElement volumeIdAttrNode = Xml.CreateElement(ElementNames.VolumeIdAttributes);
                volumeIdAttrNode.AppendChild(Xml.CreateElement(ElementNames.DataSetId));
                volumeIdAttrNode.AppendChild(Xml.CreateElement(ElementNames.FilesystemId));
                volumeIdAttrNode.AppendChild(Xml.CreateElement(ElementNames.MasterDataSetId));
                volumeIdAttrNode.AppendChild(Xml.CreateElement(ElementNames.Name));
                desiredAttrsNode.AppendChild(volumeIdAttrNode);
                volumeIdInfoNode.AppendChild(desiredAttrsNode);
                // A zero or negative maxRecords adds no limit element.
                if (maxRecords > 0)
                {
                    XmlElement maximumRecordsNode = Xml.CreateElement(ElementNames.MaximumRecords);
                    maximumRecordsNode.InnerText = maxRecords.ToString();
                    volumeIdInfoNode.AppendChild(maximumRecordsNode);
                }
                if (tag != null)
                {
                    XmlElement tagNode = Xml.CreateElement(ElementNames.Tag);
                    tagNode.InnerText = tag;
                    volumeIdInfoNode.AppendChild(tagNode);
                }
                // The finished element goes under the message's netapp root node.
                Xml[Node.NetApp].AppendChild(volumeIdInfoNode);
            }
        }
        /// <summary>
        /// Represents the result of a volume get iterator operation 
        /// </summary>
        /// <remarks>
        /// This type of result is strongly dependent on its request type because
        /// the result set can be depending on the command, for example, either
        /// something about volume atributes, volume space information or even
        /// the sum of all volumes. 
        /// </remarks>
        internal class IterGetResultMessage : ResultMessage
        {
            /// <summary>
            /// Gets a re-usable iterator tag
            /// </summary>
            public string Tag
            {
                // Searches the whole reply for next-tag, not only the result element, and returns
                // the first match's text. Null means there are no more pages.
                get
                {
                    this.Result.CheckStatus();
                    if (this.Xml.GetElementsByTagName(ElementNames.NextTag).Count > 0)
                    {
                        return this.Xml.GetElementsByTagName(ElementNames.NextTag)[0].InnerText;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Gets the number amount of records returned
            /// </summary>
            public int RecNum
            {
                get
                {
                    this.Result.CheckStatus();
                    // Parsed with the invariant culture; assumes the num-records element is
                    // present.
                    int num = Int32.Parse(this.Xml.GetElementsByTagName(ElementNames.RecordsNum)[0].InnerText, CultureInfo.InvariantCulture);
                    return num;
                }
            }

            /// <summary>
            /// Builds a new list from the XML on every read, so reading it twice parses the page
            /// twice.
            /// </summary>
            public ICollection<NaVolumeIdAttributes> VolumeIdData
            {
                get
                {
                    this.Result.CheckStatus();
                    try
                    {
                        var attributes = new List<NaVolumeIdAttributes>();
                        // Each child of attributes-list is one volume, and an empty list gives an
                        // empty collection.
                        foreach (XmlNode nodeOfInterest in this.ResultElement[ElementNames.AttributesList].ChildNodes)
                        {
                            var attribute = new NaVolumeIdAttributes();
                            // Each field is set only when its element exists; absent fields stay
                            // null.
                            if (nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.DataSetId] != null)
                            {
                                attribute.DataSetId = long.Parse(nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.DataSetId].InnerText);
                            }
                            if (nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.FilesystemId] != null)
                            {
                                attribute.FilesystemId = nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.FilesystemId].InnerText;
                            }
                            if (nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.MasterDataSetId] != null)
                            {
                                attribute.MasterDataSetId = long.Parse(nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.MasterDataSetId].InnerText);
                            }
                            if (nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.JunctionPath] != null)
                            {
                                attribute.JunctionPath = nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.JunctionPath].InnerText;
                            }
                            if (nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.Name] != null)
                            {
                                attribute.Name = nodeOfInterest[ElementNames.VolumeIdAttributes][ElementNames.Name].InnerText;
                            }
                            attributes.Add(attribute);
                        }
                        return attributes;
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure while reading is rethrown with the result element attached.
                        // Examples are a missing volume-id-attributes element or a number that
                        // does not parse.
                        throw new ResultElementParseException(this.ResultElement, ex);
                    }
                    
                }
            }
        }
    }
}
