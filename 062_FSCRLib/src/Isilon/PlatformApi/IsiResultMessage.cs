/*
 * Adds result handling to a parsed message. ResultElement picks a named top-level element of the
 * document. Result builds a new IsiResult on each access from the error list under that element.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System.Xml;

    public class IsiResultMessage : IsiMessage
    {
        /// <summary>
        /// Each access parses again and returns a separate object; each child node of the error
        /// list becomes one IsiError, even when it lacks code or message.
        /// </summary>
        public IsiResult Result
        {
            get
            {
                var r =
                    new IsiResult();

                r.Xml = Xml.OuterXml;

                if (ResultElement[v.mv(0x36615E6E)] != null)
                    foreach (XmlNode node in ResultElement[v.mv(0x36615E6E)].ChildNodes)
                    {
                        var nd =
                            new IsiError();

                        if (node[v.mv(0x36615E1D)] != null)
                            nd.Code =
                                node[v.mv(0x36615E1D)].InnerText;

                        if (node[v.mv(0x36615E06)] != null)
                            nd.Message =
                                node[v.mv(0x36615E06)].InnerText;

                        r.Errors.Add(nd);
                }

                return r;
            }
        }

        /// <summary>
        /// Returns null when the document has no element with that name.
        /// </summary>
        protected XmlElement ResultElement
        {
            get
            {
                var e =
                    Xml[v.mv(0x3661570F)];

                return e;
            }
        }
    }
}
