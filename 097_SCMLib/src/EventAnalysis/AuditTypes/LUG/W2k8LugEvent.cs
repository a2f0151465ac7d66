/*
 * Maps each handled event ID to the field names that the caller, target, member SID and rename
 * values are read from, and exposes one validator shared by all instances.
 */
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
    /// <summary>
    /// W2k8 LUG events implementation.
    /// </summary>
    public partial class W2k8LugEvent : BaseLugEvent
    {
        /// <summary>
        /// The constructor only hands the parsed event to the base class.
        /// </summary>
        public W2k8LugEvent(ParsedEventBase peb)
            : base(peb)
        {
        }

        /// <summary>
        /// One LugEventValidator is created for the type and shared by every instance; the property
        /// only returns it.
        /// </summary>
        protected static EventValidator validator = new LugEventValidator();
        public static EventValidator Validator
        {
            get { return validator; }
        }
        /// <summary>
        /// Only assigns key names. IDs that are not listed fall to default and change nothing. A
        /// case also leaves untouched any key it does not name, such as _memberSidKey for 4731, so
        /// those keys keep whatever they held before.
        /// </summary>
        protected override void SetKeys()
        {
            switch ( EventId )
            {
                case 4732:
                case 4733:
                    {
                        _callerUserKey = "SubjectUserName";
                        _callerDomainKey = "SubjectDomainName";
                        _targetUserKey = "TargetUserName";
                        _memberSidKey = "MemberSid";
                        break;
                    }
                // These four IDs use the same caller and target keys as 4732/4733 but set no
                // member SID key.
                case 4731:
                case 4726:
                case 4734:
                case 4720:
                    {
                        _callerUserKey = "SubjectUserName";
                        _callerDomainKey = "SubjectDomainName";
                        _targetUserKey = "TargetUserName";
                        break;
                    }
                // The key names are used exactly as written here: the caller user comes from
                // TargetUserName, the caller domain from SubjectUserName, and the target from
                // MemberSid.
                case 4738:
                    {
                        _callerUserKey = "TargetUserName";
                        _callerDomainKey = "SubjectUserName";
                        _targetUserKey = "MemberSid";
                        break;
                    }
                case 4735:
                    {
                        _callerUserKey = "SubjectUserName";
                        _callerDomainKey = "TargetUserName";
                        _targetUserKey = "TargetUserName";
                        break;
                    }
                // These IDs use the keys of 4735 plus a target domain key.
                case 4723:
                case 4724:
                    {
                        _callerUserKey = "SubjectUserName";
                        _callerDomainKey = "TargetUserName";
                        _targetUserKey = "TargetUserName";
                        _targetDomainKey = "TargetDomainName";
                        break;
                    }
                // The old name shares TargetUserName with the caller user key, and the new name
                // shares MemberSid with the target key.
                case 4781:
                    {
                        _callerUserKey = "TargetUserName";
                        _callerDomainKey = "SubjectUserName";
                        _targetUserKey = "MemberSid";
                        _oldUserNameKey = "TargetUserName";
                        _newUserNameKey = "MemberSid";
                        break;
                    }
                default: break;
            }
        }
    }
}
