/*
 * Fetches the cluster's auditing settings through the Platform API. GetSettings sends one request
 * and wraps the reply in SettingsGetResultMessage, whose Config property turns the XML result into
 * an IsiAuditSettings. The parsing runs on every read of Config, so each read builds a new
 * settings object.
 */
using System;
using System.Xml;
using FSCRLib.Common;
using System.Globalization;

namespace FSCRLib.Isilon.PlatformApi
{
    /// <summary>
    /// Wrapper class for IsiAudit class of Configuration API.
    /// </summary>
    class IsiAudit : BaseWrapper
    {
        /// <summary>
        /// Obtains Isilon auditing settings.
        /// </summary>
        /// <returns>
        /// Isilon auditing settings.
        /// </returns>
        public IsiAuditSettings GetSettings()
        {
            // The resource name is the API version followed by _audit_settings, for example
            // 1_audit_settings at the default version 1; WriteRequest receives null for its other
            // two arguments.
            SettingsGetResultMessage resultMessage = 
                new SettingsGetResultMessage(
                    Connection.WriteRequest(
                        String.Format("{0}_audit_settings", ApiVersion, System.Globalization.CultureInfo.InvariantCulture), 
                        null,
                        null));

            return resultMessage.Config;
        }
        /// <summary>
        /// Represents the answer to settings get request.
        /// </summary>
        internal class SettingsGetResultMessage : IsiResultMessage
        {
            /// <summary>
            /// Isilon Auditing settings.
            /// </summary>
            public IsiAuditSettings Config
            {                
                get
                {                    
                    // Runs before the try block, so anything it throws is not wrapped in
                    // ResultElementParseException.
                    Result.CheckStatus();
                    try
                    {                        
                        IsiAuditSettings certain = new IsiAuditSettings();

                        // All settings are children of the items element. Each child is optional
                        // and left at its default when absent; if items itself is missing, the
                        // first access to it fails and the failure is wrapped below.
                        XmlElement resultCertain = ResultElement["items"];

                        if (resultCertain["audited_zones"] != null)
                        {                            
                            // Each child node adds its inner text, so the list keeps the order of
                            // the XML.
                            foreach (XmlNode xmlAuditedZone in resultCertain["audited_zones"].ChildNodes)
                            {                            
                                certain.AuditedZones.Add(xmlAuditedZone.InnerText);
                            }
                        }

                        if (resultCertain["ceea_uris"] != null)
                        {
                            foreach (XmlNode xmlUri in resultCertain["ceea_uris"].ChildNodes)
                            {                            
                                certain.CeeServerUris.Add(xmlUri.InnerText);
                            }                            
                        }

                        if (resultCertain["config_auditing_enabled"] != null)
                        {
                            // Boolean.Parse accepts only true or false text, ignoring case and
                            // surrounding white space; anything else throws and is wrapped below.
                            certain.ConfigAuditingEnabled = Boolean.Parse(resultCertain["config_auditing_enabled"].InnerText);
                        }

                        if (resultCertain["config_syslog_enabled"] != null)
                        {
                            certain.ConfigSyslogEnabled = Boolean.Parse(resultCertain["config_syslog_enabled"].InnerText);
                        }

                        if (resultCertain["hostname"] != null)
                        {
                            certain.Hostname = resultCertain["hostname"].InnerText;
                        }                        
                        if (resultCertain["protocol_auditing_enabled"] != null)
                        {
                            certain.ProtocolAuditingEnabled = Boolean.Parse(resultCertain["protocol_auditing_enabled"].InnerText);
                        }

                        return certain;
                    }
                    catch (Exception e)
                    {                        
                        // Any parsing failure is rethrown as ResultElementParseException, which is
                        // given both the result element and the original exception.
                        throw new ResultElementParseException(ResultElement, e);
                    }                    
                }
            }

        }
    }
}
