/*
 * Turns the reply to an audit-configuration get into a FileserviceAuditConfig. Config checks the
 * status, then reads fields from fileservice-audit-config-info/attributes. Required fields are
 * parsed directly. Optional ones are read only when present. Event names are mapped to flag bits
 * through a table that the constructor fills.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    internal class FileserviceAuditConfigtResultMessage : ResultMessage
    {
        /// <summary>
        /// Reply event names mapped to flags; names not listed here are skipped.
        /// </summary>
        private readonly Dictionary<string, FileserviceAuditConfig.EventCategory> _eventCategories =
            new Dictionary<string, FileserviceAuditConfig.EventCategory>();

        public FileserviceAuditConfigtResultMessage(ResultMessage message)
            : base(message)
        {
            _eventCategories["file-ops"] = FileserviceAuditConfig.EventCategory.FileOps;
            _eventCategories["cifs-logon-logoff"] = FileserviceAuditConfig.EventCategory.CifsLogonLogoff;
            _eventCategories["cap-staging"] = FileserviceAuditConfig.EventCategory.CapStaging;
        }

        public FileserviceAuditConfig Config
        {
            get
            {
                Result.CheckStatus();

                FileserviceAuditConfig config = new FileserviceAuditConfig();
                // Info, attributes, audit-guarantee, destination, enable, rotate-limit and vserver
                // are read without null checks, so a missing one throws; unlike the enumerators,
                // nothing here wraps the error.
                XmlElement attribElement = ResultElement["fileservice-audit-config-info"]["attributes"];
                // Boolean.Parse accepts true or false in any letter case and throws on other text.
                config.AuditGuarantee = Boolean.Parse(attribElement["audit-guarantee"].InnerText);
                config.Destination = attribElement["destination"].InnerText;
                config.IsEnabled = Boolean.Parse(attribElement["enable"].InnerText);
                config.RotateLimit = Int32.Parse(attribElement["rotate-limit"].InnerText);
                if (attribElement["rotate-size"] != null)
                    config.RotateSize = Int64.Parse(attribElement["rotate-size"].InnerText);
                if (attribElement["rotation-schedule-description"] != null)
                    config.RotationScheduleDescription = attribElement["rotation-schedule-description"].InnerText;

                if (attribElement["format"] != null)
                {
                    // Format is matched ignoring case; an unknown value leaves Format unchanged.
                    if (StringComparer.OrdinalIgnoreCase.Equals("evtx", attribElement["format"].InnerText))
                        config.Format = AuditLogFormat.Evtx;
                    else if (StringComparer.OrdinalIgnoreCase.Equals("xml", attribElement["format"].InnerText))
                        config.Format = AuditLogFormat.Xml;
                }

                if (attribElement["events"] != null)
                {
                    foreach (XmlNode eventElement in attribElement["events"].ChildNodes)
                    {
                        if (!_eventCategories.ContainsKey(eventElement.InnerText))
                            continue;

                        // AuditEvents starts at None, so values accumulate: file-ops then
                        // cap-staging gives 0x01 | 0x04 = 0x05.
                        config.AuditEvents =
                            config.AuditEvents == null
                                ? (FileserviceAuditConfig.EventCategory?) null
                                : config.AuditEvents.Value | _eventCategories[eventElement.InnerText];
                    }
                }
                else
                {
                    // With no events element the result is FileOps alone; an events element with
                    // no known names leaves None.
                    config.AuditEvents = FileserviceAuditConfig.EventCategory.FileOps;
                }

                config.Vserver = attribElement["vserver"].InnerText;

                return config;
            }
        }
    }
}
