/*
 * Reads a zone's audit settings through API version 7 and turns them into an IsiZoneAuditSettings.
 * Read sends one request with the zone in the query. The nested message class checks the status,
 * then ORs each list of parsed event names into a flag value.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.Xml;
    using System.Globalization;

    internal class IsiZoneAuditSettingsReader : BaseWrapper
    {
        public IsiZoneAuditSettingsReader(IsiConnectionParameters p)
            : base(p)
        {
            // The version is set before any request, so every path this reader builds uses version
            // 7.
            ApiVersion = 7;
        }

        public IsiZoneAuditSettings Read(string zone)
        {
            var result =
                new EnumGetResultMessage
                    (
                        Connection.WriteRequest
                        (
                            string.Format(CultureInfo.InvariantCulture, v.mv(0x366159D3), ApiVersion),
                            v.mv(0x36615E96) + zone,
                            null
                        )
                    );

            return result.Settings;
        }

        internal class EnumGetResultMessage : IsiResultMessage
        {
            public IsiZoneAuditSettings Settings
            {
                get
                {
                    // Runs before the try, so error responses raise IsiResultException unwrapped.
                    Result.CheckStatus();

                    try
                    {
                        ZoneAuditEvent success = default(ZoneAuditEvent), failure = default(ZoneAuditEvent), syslog = default(ZoneAuditEvent);
                        bool enabled = false;

                        // If this element is missing, the next access throws
                        // NullReferenceException, which the catch wraps as a parse failure.
                        var xm =
                            ResultElement[v.mv(0x36615AB1)];

                        // Entries combine with OR: parsed values 0x1 and 0x4 give 0x5, and a
                        // missing list leaves zero.
                        if (xm[v.mv(0x36615E34)] != null)
                            foreach (XmlNode child in xm[v.mv(0x36615E34)].ChildNodes)
                                failure |= (ZoneAuditEvent)IsiZoneEnumerator.Parse(child.InnerText);

                        if (xm[v.mv(0x36615E20)] != null)
                            foreach (XmlNode child in xm[v.mv(0x36615E20)].ChildNodes)
                                success |= (ZoneAuditEvent)IsiZoneEnumerator.Parse(child.InnerText);

                        // bool.Parse accepts "true" or "false" in any case; other text throws
                        // FormatException, which the catch wraps.
                        if (xm[v.mv(0x36615EDC)] != null)
                            enabled = bool.Parse(xm[v.mv(0x36615EDC)].InnerText);

                        if (xm[v.mv(0x36615EFC)] != null)
                            foreach (XmlNode child in xm[v.mv(0x36615EFC)].ChildNodes)
                                syslog |= (ZoneAuditEvent)IsiZoneEnumerator.Parse(child.InnerText);

                        return new IsiZoneAuditSettings(success, failure, enabled, syslog);
                    }
                    catch (Exception ex)
                    {
                        throw new ResultElementParseException(ResultElement, ex);
                    }
                }
            }
        }
    }
}
