/*
 * Describes a single security entry: a SID string, an object GUID, an integer of property flags,
 * an entry type and a flag saying whether the entry is calculated. The constructor fills every
 * field through the setters, and all of them remain writable afterwards. The System import
 * supplies Guid. The GUID, flags, type and calculated flag are value types, so each entry holds
 * its own copies, while the SID is a string that may be null.
 */
using System;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepSecurityEntry : IConfRepSecurityEntry
    {
        /// <summary>
        /// 属性值
        /// </summary>
        private int propertyFlagValue;

        /// <summary>
        /// 对象GUID
        /// </summary>
        private Guid objectGuid;

        /// <summary>
        /// SID
        /// </summary>
        private string sid;

        /// <summary>
        /// 类型
        /// </summary>
        private ConfRepSecurityEntryType type;

        /// <summary>
        /// 是否计算
        /// </summary>
        private bool calculated;

        /// <summary>
        /// 构造器.
        /// </summary>
        /// <param name="SID">SID</param>
        /// <param name="ObjectGUID">对象GUID</param>
        /// <param name="PropertyFlagValue">属性值</param>
        /// <param name="Type">类型</param>
        /// <param name="Calculated">是否计算</param>
        public ConfRepSecurityEntry(string SID, Guid ObjectGUID, int PropertyFlagValue, 
            ConfRepSecurityEntryType Type, bool Calculated)
        {
            // No argument is validated, so a null SID, Guid.Empty or any int flag value is stored
            // exactly as passed.
            this.SID = SID;
            this.ObjectGUID = ObjectGUID;
            this.PropertyFlagValue = PropertyFlagValue;
            this.Type = Type;
            this.Calculated = Calculated;
        }

        /// <summary>
        /// 属性值
        /// </summary>
        public int PropertyFlagValue
        {
            get
            {
                return this.propertyFlagValue;
            }
            set
            {
                // The flags stay a raw int with no masking or range check, so negative values and
                // any bit combination are accepted.
                this.propertyFlagValue = value;
            }
        }

        /// <summary>
        /// 对象GUID
        /// </summary>
        public Guid ObjectGUID
        {
            get { return this.objectGuid; }
            set { this.objectGuid = value; }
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
        /// 类型
        /// </summary>
        public ConfRepSecurityEntryType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// 是否计算
        /// </summary>
        public bool Calculated
        {
            get { return this.calculated; }
            set { this.calculated = value; }
        }
    }
}
