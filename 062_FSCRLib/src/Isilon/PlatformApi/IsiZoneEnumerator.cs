/*
 * Requests the zone list through the inherited Connection and turns the XML result into
 * IsiZoneInfo objects. Enumerate builds the request path from the EnumZones template and
 * ApiVersion, then reads Zones on EnumGetResultMessage, so the whole response is parsed before
 * Enumerate returns. Each zone element is read field by field, and each audit event list is folded
 * into one ZoneAuditEvent value by OR-ing the flag parsed from every child. Any error during
 * parsing is rethrown as ResultElementParseException carrying the result element.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using FSCRLib.Properties;

    internal class IsiZoneEnumerator : BaseWrapper
    {
        public IEnumerable<IsiZoneInfo> Enumerate()
        {
            // Because Zones is read here, a bad status or a parse failure surfaces as an exception
            // from this call rather than later.
            return new EnumGetResultMessage(Connection.WriteRequest(string.Format(Resources.EnumZones, ApiVersion, CultureInfo.InvariantCulture), null, null)).Zones;
        }

        /// <summary>
        /// This Enum.Parse overload is case-sensitive and throws ArgumentException for an unknown
        /// name; comma-separated names are accepted and come back combined.
        /// </summary>
        internal static ZoneAuditEvent Parse(string value)
        {
            return (ZoneAuditEvent) Enum.Parse(typeof(ZoneAuditEvent), value);
        }

        internal class EnumGetResultMessage : IsiResultMessage
        {
            public ICollection<IsiZoneInfo> Zones
            {
                get
                {
                    XmlNode node;
                    List<IsiZoneInfo> zones;
                    // Status is checked outside the try, so a status failure propagates as is and
                    // is not wrapped in ResultElementParseException.
                    Result.CheckStatus();
                    try
                    {
                        zones = new List<IsiZoneInfo>();
                        // If the zones element is missing, the indexer yields null and ChildNodes
                        // throws, which the catch below wraps like any other parse error.
                        foreach (XmlNode zoneNode in ResultElement[Resources.ZoneElementName].ChildNodes)
                        {
                            node = zoneNode;
                            IsiZoneInfo item = new IsiZoneInfo();
                            // Every field is optional: an absent element leaves the default, which
                            // is a null string, id 0, false or no flags.
                            if (node[Resources.ZoneNameElementName] != null)
                            {
                                item.Name = node[Resources.ZoneNameElementName].InnerText;
                            }
                            if (node[Resources.IdElementName] != null)
                            {
                                // int.Parse and bool.Parse throw on unexpected text, which aborts
                                // the whole enumeration through the catch below.
                                item.ZoneId = int.Parse(node[Resources.IdElementName].InnerText);
                            }
                            if (node[Resources.IsSystemElementName] != null)
                            {
                                item.IsSystem = bool.Parse(node[Resources.IsSystemElementName].InnerText);
                            }
                            if (node[Resources.PathElementName] != null)
                            {
                                item.Path = node[Resources.PathElementName].InnerText;
                            }
                            if (node[Resources.ProtoAuditEnableElementName] != null)
                            {
                                item.ProtocolAuditEnabled = bool.Parse(node[Resources.ProtoAuditEnableElementName].InnerText);
                            }
                            if (node[Resources.GlobalAuditFailureElementName] != null)
                            {
                                foreach (XmlNode nodeEvent in node[Resources.GlobalAuditFailureElementName].ChildNodes)
                                {
                                    // Each child adds one flag, so two children naming different
                                    // events leave both bits set in AuditFailure.
                                    item.AuditFailure |= IsiZoneEnumerator.Parse(nodeEvent.InnerText);
                                }
                            }
                            if (node[Resources.GlobalAuditSuccessElementName] != null)
                            {
                                foreach (XmlNode nodeSuccess in node[Resources.GlobalAuditSuccessElementName].ChildNodes)
                                {
                                    item.AuditSuccess |= IsiZoneEnumerator.Parse(nodeSuccess.InnerText);
                                }
                            }
                            if (node[Resources.SyslogForwardingEnableElementName] != null)
                            {
                                item.SyslogForwardingEnabled = bool.Parse(node[Resources.SyslogForwardingEnableElementName].InnerText);
                            }
                            if (node[Resources.SyslogAuditEventsElementName] != null)
                            {
                                foreach (XmlNode nodeSyslog in node[Resources.SyslogAuditEventsElementName].ChildNodes)
                                {
                                    item.SyslogAuditEvents |= IsiZoneEnumerator.Parse(nodeSyslog.InnerText);
                                }
                            }
                            zones.Add(item);
                        }
                    }
                    catch (Exception e)
                    {
                        // One malformed zone discards every zone parsed so far; no partial list is
                        // returned.
                        throw new ResultElementParseException(ResultElement, e);
                    }
                    return zones;
                }
            }
        }
    }
}
