namespace Ellavan.SQLA.Library.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [DebuggerNonUserCode(), GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    public class EventLogResources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager(("Ellavan.SQLA.Library.Properties.EventLogResources".DS()), typeof(Ellavan.SQLA.Library.Properties.EventLogResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string ACCESS_MAIL_STORAGE_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7B72".DS()), resourceCulture);
            }
        }

        public static string CONFIGURATION_SERVICE_CONNECTION_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7B15".DS()), resourceCulture);
            }
        }

        public static string LoadChangesFailed
        {
            get
            {
                return ResourceManager.GetString("LoadChangesFailed", resourceCulture);
            }
        }

        public static string MO_NET_PATH_NOT_AVAILABLE
        {
            get
            {
                return ResourceManager.GetString("MO_NET_PATH_NOT_AVAILABLE", resourceCulture);
            }
        }

        public static string CANT_LOAD_DDL_BUFFER
        {
            get
            {
                return ResourceManager.GetString("CANT_LOAD_DDL_BUFFER", resourceCulture);
            }
        }

        public static string MO_NOT_CONTAIN_ELEMENTS
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7BCE".DS()), resourceCulture);
            }
        }

        public static string PROCESSING_OLD_SERVERS_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7BF4".DS()), resourceCulture);
            }
        }

        public static string PROCESSING_SERVER_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7C11".DS()), resourceCulture);
            }
        }

        public static string REMOVE_OLD_DATA_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7C31".DS()), resourceCulture);
            }
        }

        public static string REMOVE_TEMP_FILE_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7D4B".DS()), resourceCulture);
            }
        }

        public static string UNEXPECTED_DML_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7D6E".DS()), resourceCulture);
            }
        }

        public static string UNEXPECTED_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7D69".DS()), resourceCulture);
            }
        }

        public static string UNEXPECTED_HISTORY_ERROR
        {
            get
            {
                return ResourceManager.GetString(("\uF5CB\u7D08".DS()), resourceCulture);
            }
        }
    }
}
