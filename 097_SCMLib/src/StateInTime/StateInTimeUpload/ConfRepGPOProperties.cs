/*
 * Holds one setting row inside a group policy folder: its internal setting name plus ten numbered
 * value strings. The class only stores what callers assign, with no checks, and every field starts
 * as null. The ten value slots match in count the ten header slots on ConfRepGPOFolder, which
 * lists these rows in its GPOProperties.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class ConfRepGPOProperties : IConfRepGPOProperties
    {
        #region IConfRepGPOProperties Members

        /// <summary>
        /// Nothing here links a Value slot to a header by index; each is stored on its own, so
        /// unused slots simply remain null.
        /// </summary>
        private string _SettingInternalName;
        private string _Value0;
        private string _Value1;
        private string _Value2;
        private string _Value3;
        private string _Value4;
        private string _Value5;
        private string _Value6;
        private string _Value7;
        private string _Value8;
        private string _Value9;

        /// <summary>
        /// Set to any string, including null or empty; nothing here checks it for uniqueness within
        /// a folder.
        /// </summary>
        public string SettingInternalName
        {
            get
            {
                return _SettingInternalName;
            }
            set
            {
                _SettingInternalName = value;
            }
        }

        /// <summary>
        /// Value0 to Value9 share identical get and set behaviour, and only their names tell them
        /// apart.
        /// </summary>
        public string Value0
        {
            get
            {
                return _Value0;
            }
            set
            {
                _Value0 = value;
            }
        }

        public string Value1
        {
            get
            {
                return _Value1;
            }
            set
            {
                _Value1 = value;
            }
        }

        public string Value2
        {
            get
            {
                return _Value2;
            }
            set
            {
                _Value2 = value;
            }
        }

        public string Value3
        {
            get
            {
                return _Value3;
            }
            set
            {
                _Value3 = value;
            }
        }

        public string Value4
        {
            get
            {
                return _Value4;
            }
            set
            {
                _Value4 = value;
            }
        }

        public string Value5
        {
            get
            {
                return _Value5;
            }
            set
            {
                _Value5 = value;
            }
        }

        public string Value6
        {
            get
            {
                return _Value6;
            }
            set
            {
                _Value6 = value;
            }
        }

        public string Value7
        {
            get
            {
                return _Value7;
            }
            set
            {
                _Value7 = value;
            }
        }

        public string Value8
        {
            get
            {
                return _Value8;
            }
            set
            {
                _Value8 = value;
            }
        }

        public string Value9
        {
            get
            {
                return _Value9;
            }
            set
            {
                _Value9 = value;
            }
        }
        #endregion
    }
}
