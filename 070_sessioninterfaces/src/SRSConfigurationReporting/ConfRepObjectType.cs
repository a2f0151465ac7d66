/*
 * Wraps the name of a configuration object type as a mutable string. The parameterless constructor
 * starts the name as an empty string rather than null.
 */
namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepObjectType : IConfRepObjectType
    {
        /// <summary>
        /// 对象类型名称
        /// </summary>
        private string objectTypeName;

        /// <summary>
        /// 构造器.
        /// </summary>
        /// <param name="sObjectTypeName">对象类型名称</param>
        public ConfRepObjectType(string sObjectTypeName)
        {
            // The supplied name is stored as given, with no null or empty check, unlike the
            // parameterless path below.
            this.objectTypeName = sObjectTypeName;
        }

        /// <summary>
        /// 构造器.
        /// </summary>
        public ConfRepObjectType()
        {
            // With string.Empty, reading ObjectTypeName right after default construction never
            // yields null.
            this.objectTypeName = string.Empty;
        }

        /// <summary>
        /// 对象类型名称.
        /// </summary>
        public string ObjectTypeName
        {
            get
            {
                return this.objectTypeName;
            }
            set
            {
                this.objectTypeName = value;
            }
        }
    }
}
