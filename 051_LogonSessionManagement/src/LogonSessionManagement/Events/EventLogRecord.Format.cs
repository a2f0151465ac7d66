namespace LogonSessionManagement.Events
{
    /// <summary>
    /// The record format's separators and tags (the part of the class that was not shipped):
    /// "tag~value#" fields, the tags as the product's own record writer names them (053 AdevtEvent),
    /// and insertion strings as "%%n" like NewEventLogRecord reads them.
    /// </summary>
    public partial class EventLogRecord
    {
        internal const char RECORD_SEPARATOR = '~';
        internal const char FIELD_SEPARATOR = '#';
        internal const string ENCODED_STRING_PREFIX = "^";

        internal const string TIMESTAMP_TAG = "TW";
        internal const string TIME_TAG = "TWn";
        internal const string RECORD_TAG = "Rn";
        internal const string EID_TAG = "EID";
        internal const string TYPE_TAG = "ET";
        internal const string CTG_TAG = "EC";
        internal const string SOURCE_TAG = "ES";
        internal const string MC_TAG = "comp";
        internal const string SID_TAG = "user_sid";
        internal const string USR_TAG = "user_name";
        internal const string DOMAIN_TAG = "user_domain";
        internal const string STRING_TAG = "%%";
    }
}
