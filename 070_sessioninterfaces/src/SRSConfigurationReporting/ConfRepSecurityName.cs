using System;

namespace sessioninterfaces.SRSConfigurationReporting
{
    /// <summary>
    /// Pairs a display name with a SID and a name type. Nothing stops the name and the SID from
    /// disagreeing, and nothing here checks that they do.
    /// </summary>
    public class ConfRepSecurityName : IConfRepSecurityName
    {
        /// <summary>
        /// 安全名称
        /// </summary>
        private string name;

        /// <summary>
        /// SID
        /// </summary>
        private string sid;

        /// <summary>
        /// 安全名称类型
        /// </summary>
        private ConfRepSecurityNameType type;

        /// <summary>
        /// 构造器.
        /// </summary>
        /// <param name="Name">安全名称</param>
        /// <param name="SID">SID</param>
        /// <param name="Type">安全名称类型</param>
        public ConfRepSecurityName(string Name, string SID, ConfRepSecurityNameType Type)
        {
            // All three values are assigned through the public setters and stored as given, so a
            // null Name or SID is kept.
            this.Name = Name;
            this.SID = SID;
            this.Type = Type;
        }

        /// <summary>
        /// 安全名称
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// SID
        /// </summary>
        public string SID
        {
            get { return this.sid; }
            set { this.sid = value; }
        }

        /// <summary>
        /// 安全名称类型
        /// </summary>
        public ConfRepSecurityNameType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }
    }
}
