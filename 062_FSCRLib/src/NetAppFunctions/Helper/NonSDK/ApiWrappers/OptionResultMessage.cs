/*
 * Interprets a parsed reply as the result of an option query or update. OptionResult turns the
 * reply status into an OptionResult and, for passed replies, maps the text of the first constraint
 * element to a ClusterConstraint. OptionGetResult and OptionSetResult both start from that
 * property and add the option value or a message. Every getter re-reads the XML on each access, so
 * nothing is cached between calls.
 */
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;
using System.Xml;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class OptionResultMessage : ResultMessage
    {
        public OptionResult OptionResult
        {
            get
            {
                OptionResult value = new OptionResult(Result);
                if (value.Status == NetAppResultStatus.Passed)
                {
                    // A passed reply is expected to carry this element, and only the first match
                    // is read.
                    string constraint = Xml.GetElementsByTagName(v.mv(912344732))[0].InnerText;
                    // Text matching none of the five known values leaves ClusterConstraint as the
                    // OptionResult constructor set it.
                    if (constraint == v.mv(912344410))
                        value.ClusterConstraint = ClusterConstraint.None;
                    else if (constraint == v.mv(912344399))
                        value.ClusterConstraint = ClusterConstraint.OnlyOne;
                    else if (constraint == v.mv(912344444))
                        value.ClusterConstraint = ClusterConstraint.SamePreferred;
                    else if (constraint == v.mv(912344427))
                        value.ClusterConstraint = ClusterConstraint.SameRequired;
                    else if (constraint == v.mv(912344327))
                        value.ClusterConstraint = ClusterConstraint.Unknown;
                }
                return value;
            }
        }

        public OptionGetResult OptionGetResult
        {
            get
            {
                OptionGetResult value = new OptionGetResult(OptionResult);
                if (value.Status != NetAppResultStatus.Passed)
                    return value;
                // Reached only on a passed status, and the first matching element is taken as the
                // option value.
                XmlNodeList data = Xml.GetElementsByTagName(v.mv(912363498));
                value.Value = data[0].InnerText;
                return value;
            }
        }

        public OptionSetResult OptionSetResult
        {
            get
            {
                OptionSetResult value = new OptionSetResult(OptionResult);
                if (value.Status == NetAppResultStatus.Passed)
                {
                    XmlNodeList data = Xml.GetElementsByTagName(v.mv(912350726));
                    // With zero matching elements, or with several, the message stays unset.
                    if (data.Count == 1)
                        value.Message = data[0].InnerText;
                }
                return value;
            }
        }
    }
}
