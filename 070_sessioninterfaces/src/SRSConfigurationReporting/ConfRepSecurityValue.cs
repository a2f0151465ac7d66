/*
 * Holds the security data reported for one ACL: a BaseACL string, whether it is inherited from its
 * container, and the list of entries it contains. Everything arrives through the constructor,
 * which assigns via the setters without validation, and every part stays writable.
 */
using System.Collections.Generic;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepSecurityValue : IConfRepSecurityValue
    {
        /// <summary>
        /// 是否继承自容器
        /// </summary>
        private bool inherited;

        /// <summary>
        /// 容器
        /// </summary>
        private string baseAcl;

        /// <summary>
        /// 安全入口列表
        /// </summary>
        private List<IConfRepSecurityEntry> securityEntries;

        /// <summary>
        /// 构造器.
        /// </summary>
        /// <param name="BaseACL">容器</param>
        /// <param name="Inherited">是否继承自容器</param>
        /// <param name="SecurityEntries">安全入口列表</param>
        public ConfRepSecurityValue(string BaseACL, bool Inherited, List<IConfRepSecurityEntry> SecurityEntries)
        {
            this.BaseACL = BaseACL;
            this.Inherited = Inherited;
            // The entry list is stored by reference, so the caller and this object share one list.
            // An empty list means no entries, while a null list is also accepted, so code reading
            // SecurityEntries needs its own null check.
            this.SecurityEntries = SecurityEntries;
        }

        /// <summary>
        /// 是否继承自容器
        /// </summary>
        public bool Inherited
        {
            get
            {
                return this.inherited;
            }
            set
            {
                this.inherited = value;
            }
        }

        /// <summary>
        /// 容器
        /// </summary>
        public string BaseACL
        {
            get { return this.baseAcl; }
            set { this.baseAcl = value; }
        }
        
        /// <summary>
        /// 安全入口列表
        /// </summary>
        public List<IConfRepSecurityEntry> SecurityEntries
        {
            get
            {
                return this.securityEntries;
            }
            set
            {
                this.securityEntries = value;
            }
        }
    }
}
