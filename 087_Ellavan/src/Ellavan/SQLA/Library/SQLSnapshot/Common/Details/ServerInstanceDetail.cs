/*
 * Describes one server instance as identity, date, collation and version strings plus lists of
 * configuration entries and permissions, with detailsType fixed to Server_Instance.
 * ServerInstanceConfig pairs a setting's name with its configured and running values.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    public class ServerInstanceConfig
    {
        public string name;
        public Int32 configured_value;
        public Int32 running_value;

        public ServerInstanceConfig(string name, Int32 configured_value, Int32 running_value)
        {
            this.name = name;
            this.configured_value = configured_value;
            this.running_value = running_value;
        }
    }
    public class ServerInstanceDetail : Detail
    {
        public string id = string.Empty;
        /// <summary>
        /// Unlike the other fields, this starts as null, so readers must check it before use.
        /// </summary>
        public string[] status = null;
        public string modify_date = string.Empty;
        public string collation = string.Empty;
        /// <summary>
        /// Both lists start empty, so callers can add entries without creating them.
        /// </summary>
        public List<ServerInstanceConfig> configurations = new List<ServerInstanceConfig>();
        public List<string> permissions = new List<string>();
        public string server_version = string.Empty;
        public string server_edition = string.Empty;
        public ServerInstanceDetail() { 
        }
        public override Common.DetailsType detailsType
        {
            get { return DetailsType.Server_Instance; }
        }
    }
}
