/*
 * Groups what is reported for one configuration object: the object itself, a list of its property
 * values, and two separate security values labelled DACL and SACL. The constructor sets all four
 * through the public setters, none is checked for null, and each may be replaced later. The
 * property list is kept by reference, so items the caller adds to or removes from that list after
 * construction appear here too.
 */
using System.Collections.Generic;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepObjectValue : IConfRepObjectValue
    {
        /// <summary>
        /// 配置检测对象
        /// </summary>
        private IConfRepObject confRepObject;

        /// <summary>
        /// 配置对象属性值列表
        /// </summary>
        private List<IConfRepObjectPropertyValue> propertyValues;
        
        /// <summary>
        /// DACL
        /// </summary>
        private IConfRepSecurityValue daclValue;

        /// <summary>
        /// SACL
        /// </summary>
        private IConfRepSecurityValue saclValue;

        /// <summary>
        /// 构造器.
        /// </summary>
        /// <param name="ConfRepObject">配置对象</param>
        /// <param name="PropertyValues">属性值列表</param>
        /// <param name="DACLValue">属性值</param>
        /// <param name="SACLValue">属性值</param>
        public ConfRepObjectValue(IConfRepObject ConfRepObject, 
            List<IConfRepObjectPropertyValue> PropertyValues, IConfRepSecurityValue DACLValue, IConfRepSecurityValue SACLValue)
        {
            this.ConfRepObject = ConfRepObject;
            // No copy of the list is made, and both an empty list and a null list are accepted as
            // given.
            this.PropertyValues = PropertyValues;
            // Both arguments share the IConfRepSecurityValue type, so passing them in swapped
            // order still compiles but stores each under the wrong label.
            this.DACLValue = DACLValue;
            this.SACLValue = SACLValue;

        }

        /// <summary>
        /// 配置对象
        /// </summary>
        public IConfRepObject ConfRepObject
        {
            get
            {
                return this.confRepObject;
            }
            set
            {
                this.confRepObject = value;
            }
        }

        /// <summary>
        /// 属性值
        /// </summary>
        public List<IConfRepObjectPropertyValue> PropertyValues
        {
            get
            {
                // Returns the stored list itself, so callers can edit its contents in place
                // without going through the setter.
                return this.propertyValues;
            }
            set
            {
                this.propertyValues = value;
            }
        }

        /// <summary>
        /// DACL
        /// </summary>
        public IConfRepSecurityValue DACLValue
        {
            get { return this.daclValue; }
            set { this.daclValue = value; }
        }

        /// <summary>
        /// SACL
        /// </summary>
        public IConfRepSecurityValue SACLValue
        {
            get { return this.saclValue; }
            set { this.saclValue = value; }
        }
    }
}
