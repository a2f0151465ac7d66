/*
 * Holds one row of GPO settings: an internal setting name plus ten string values, Value0 to
 * Value9, matching in count the headers of ConfRepGPOFolder.
 */
namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepGPOProperties : IConfRepGPOProperties
    {
        /// <summary>
        /// No constructor sets these fields, so any slot a caller never assigns reads as null
        /// rather than an empty string.
        /// </summary>
        string csSettingInternalName;
        string csValue0;
        string csValue1;
        string csValue2;
        string csValue3;
        string csValue4;
        string csValue5;
        string csValue6;
        string csValue7;
        string csValue8;
        string csValue9;

        public string SettingInternalName { get { return csSettingInternalName;  } set { csSettingInternalName = value; } }
        public string Value0 { get { return csValue0; } set { csValue0 = value; } }
        public string Value1 { get { return csValue1; } set { csValue1 = value; } }
        public string Value2 { get { return csValue2; } set { csValue2 = value; } }
        public string Value3 { get { return csValue3; } set { csValue3 = value; } }
        public string Value4 { get { return csValue4; } set { csValue4 = value; } }
        public string Value5 { get { return csValue5; } set { csValue5 = value; } }
        public string Value6 { get { return csValue6; } set { csValue6 = value; } }
        public string Value7 { get { return csValue7; } set { csValue7 = value; } }
        public string Value8 { get { return csValue8; } set { csValue8 = value; } }
        public string Value9 { get { return csValue9; } set { csValue9 = value; } }
    }
}
