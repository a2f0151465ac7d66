/*
 * Holds one reported property of a configuration object together with its current value and the
 * value it had before, so a consumer can compare the two strings to see a change. The constructor
 * sends all three arguments through the public setters, and nothing checks for null. Either string
 * may therefore be null or empty as supplied, and so may the property reference.
 */
namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepObjectPropertyValue : IConfRepObjectPropertyValue
    {
        /// <summary>
        /// 对象属性
        /// </summary>
        private IConfRepObjectProperty objectProperty;

        /// <summary>
        /// 属性值
        /// </summary>
        private string propertyValue;

        /// <summary>
        /// 改变前的属性值
        /// </summary>
        private string beforeValue;

        /// <summary>
        /// 构造器.
        /// </summary>
        /// <param name="ObjectProperty">对象属性</param>
        /// <param name="Value">属性值</param>
        /// <param name="BeforeValue">改变前的属性值</param>
        public ConfRepObjectPropertyValue(IConfRepObjectProperty ObjectProperty, string Value, string BeforeValue)
        {
            // Assigning through the properties rather than the fields means any logic later added
            // to a setter also runs at construction.
            this.ObjectProperty = ObjectProperty;
            this.Value = Value;
            this.BeforeValue = BeforeValue;
        }

        /// <summary>
        /// 对象属性
        /// </summary>
        public IConfRepObjectProperty ObjectProperty
        {
            get
            {
                return this.objectProperty;
            }
            set
            {
                this.objectProperty = value;
            }
        }

        /// <summary>
        /// 属性值
        /// </summary>
        public string Value
        {
            get
            {
                return this.propertyValue;
            }
            set
            {
                this.propertyValue = value;
            }
        }

        /// <summary>
        /// 改变前的属性值
        /// </summary> 
        public string BeforeValue
        {
            get { return this.beforeValue; }
            set { this.beforeValue = value; }
        }
    }
}
