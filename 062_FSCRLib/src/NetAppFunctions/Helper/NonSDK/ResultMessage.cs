/*
 * Reads the status of a reply from the Data ONTAP system into a NaResult. Result records the raw
 * XML, maps the status attribute to Passed or Failed, and reads the error number and reason only
 * for failures.
 */
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;
using System;
using System.Globalization;
using System.Xml;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
    /// <summary>
    /// A NetApp message holding the result returned from the Data ONTAP system.
    /// </summary>
    public class ResultMessage : NaMessage
    {
        #region Protected Properties

        /// <summary>
        /// Returns null if the root or its child element is missing.
        /// </summary>
        protected XmlElement ResultElement
        {
            get { return Xml[yk.mv(912344935)][yk.mv(912344588)]; }
        }

        #endregion Protected Properties

        #region Public Properties

        public NaResult Result
        {
            get
            {
                NaResult naResult = new NaResult();

                naResult.Xml = this.Xml.OuterXml;

                // Uses the first matching element anywhere in the document. The reply must contain
                // one that carries the status attribute.
                XmlNodeList xmlNodeList = this.Xml.GetElementsByTagName(yk.mv(912344588));
                XmlNode attrNode = xmlNodeList[0].Attributes.GetNamedItem(yk.mv(912344796));

                // If the status text matches neither value, Status keeps its default.
                if (attrNode.InnerText == yk.mv(912344771))
                    naResult.Status = NetAppResultStatus.Failed;
                else if (attrNode.InnerText == yk.mv(912344822))
                    naResult.Status = NetAppResultStatus.Passed;

                if (naResult.Status == NetAppResultStatus.Failed)
                {
                    attrNode = xmlNodeList[0].Attributes.GetNamedItem(yk.mv(912344805));
                    // Parsed with the invariant culture; a non-numeric value throws
                    // FormatException.
                    naResult.Errno =
                        Int32.Parse(attrNode.InnerText, CultureInfo.InvariantCulture);

                    attrNode = xmlNodeList[0].Attributes.GetNamedItem(yk.mv(912344809));
                    naResult.Reason = attrNode.InnerText;
                }
                return naResult;
            }
        }


        #endregion Public Properties
    }
}
