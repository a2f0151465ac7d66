/*
 * Turns a local user or group audit event into ScEvent change records. AnalyzeEvent maps the event
 * id to an object type, a change type and an object path, and adds a detail for membership and
 * password events. ConvertToChange then packs these values, together with who and when data, into
 * one ScEvent, or into four for id 4781. GetObjectPath builds every path in both methods.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
    /// <summary>
    /// This class represents an analyzed event for local user and group operations.
    /// </summary>
    [Serializable]
    internal class AnalyzedEvent : AnalyzedEventBase<BaseLugEvent>
    {
        /// <summary>
        /// Only hands the event to the base class. objectPath, ObjectTypeValue and ChangeTypeValue
        /// stay as they are until AnalyzeEvent sets them.
        /// </summary>
        public AnalyzedEvent(BaseLugEvent e) : base(e)
        {
        }

        /// <summary>
        /// Path to the object.
        /// </summary>
        private string objectPath;

        /// <summary>
        /// Parse the user or group event.
        /// </summary>
        protected override void AnalyzeEvent()
        {
            // Ids with no case, and the listed ids that only break, leave objectPath null and
            // leave the object type and change type values untouched.
            switch (SomeEvent.EventId)
            {
                // Group lifecycle events differ only in their change type. All of them place the
                // group under the LocalGroup path by its Target name.
                case 4731: // Security enabled local group was created

                    ObjectTypeValue = StringEntities.Group;
                    objectPath = GetObjectPath(StringEntities.LocalGroup, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Add;
                    break;

                case 4735: // Security enabled local group was changed

                    ObjectTypeValue = StringEntities.Group;
                    objectPath = GetObjectPath(StringEntities.LocalGroup, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Modify;
                    break;

                case 4734: // Security enabled local group was deleted

                    ObjectTypeValue = StringEntities.Group;
                    objectPath = GetObjectPath(StringEntities.LocalGroup, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Delete;
                    break;

                // User lifecycle events mirror the group cases, with the LocalUser path and the
                // User object type.
                case 4720: // User account was created

                    ObjectTypeValue = StringEntities.User;
                    objectPath = GetObjectPath(StringEntities.LocalUser, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Add;
                    break;

                case 4738: // User account was changed

                    ObjectTypeValue = StringEntities.User;
                    objectPath = GetObjectPath(StringEntities.LocalUser, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Modify;
                    break;

                case 4726: // User account was deleted

                    ObjectTypeValue = StringEntities.User;
                    objectPath = GetObjectPath(StringEntities.LocalUser, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Delete;
                    break;

                // A membership change is recorded as a Modify of the group, with a
                // PropertyMultipleChange on the members property. An added member appears only as
                // NewValue, as the member SID, and a removed one at 4733 appears only as OldValue.
                case 4732: // Member was added to security enabled local group
                    ObjectTypeValue = StringEntities.Group;
                    objectPath = GetObjectPath(StringEntities.LocalGroup, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Modify;

                    var opmc = new PropertyMultipleChange
                    {
                        Name = StringEntities.LocalGroupMembers,

                        OldValue = null,
                        NewValue = SomeEvent.MemberSid
                    };
                    this.AddDetails(opmc);

                    break;

                case 4733: // Member was removed from security enabled local group 
                    ObjectTypeValue = StringEntities.Group;
                    objectPath = GetObjectPath(StringEntities.LocalGroup, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Modify;

                    var opmc4 = new PropertyMultipleChange
                    {
                        Name = StringEntities.LocalGroupMembers,

                        OldValue = SomeEvent.MemberSid,
                        NewValue = null
                    };
                    this.AddDetails(opmc4);

                    break;

                // Password events record only the property name, with no old or new value. They
                // are added straight to DetailsList instead of through AddDetails.
                case 4723: // An attempt was made to change an account's password
                    ObjectTypeValue = StringEntities.User;
                    objectPath = GetObjectPath(StringEntities.LocalUser, SomeEvent.Target);

                    ChangeTypeValue = ChangeType.Modify;

                    var pc = new PropertyChange
                    {
                        Name = StringEntities.LocalUserPassword
                    };
                    this.DetailsList.Add(pc);

                    break;

                case 4724: // An attempt was made to reset an account's password 
                    ObjectTypeValue = StringEntities.User;
                    objectPath = GetObjectPath(StringEntities.LocalUser, SomeEvent.Target);
                    ChangeTypeValue = ChangeType.Modify;

                    var pc3 = new PropertyChange
                    {
                        Name = StringEntities.LocalUserPassword
                    };
                    this.DetailsList.Add(pc3);
                    break;

                // These ids are accepted but set no path, type or detail.
                case 4721:
                case 4722: // User account was enabled
                case 4725: // User account was disabled

                case 4727:
                case 4728:
                case 4729:
                case 4730:

                case 4736:
                case 4737:
                    break;
            }
        }

        /// <summary>
        /// Path to the object.
        /// </summary>
        public override string ObjectPath
        {
            get
            {
                return objectPath;
            }
        }


        /// <summary>
        /// Convert the result of analysis to the binary format.
        /// </summary>
        /// <returns>A list of <see cref="ScEvent" /> objects</returns>
        public List<ScEvent> ConvertToChange()
        {
            var EventList = new List<ScEvent>();
            var change = new ScEvent();
            string userDomainName = SomeEvent.Domain + @"\" + SomeEvent.User;
            // For 4723 the subject is the target account instead, built from TargetDomain and
            // Target.
            if (SomeEvent.EventId == 4723)
                userDomainName = SomeEvent.TargetDomain + @"\" + SomeEvent.Target;
            change.WhoData.Add(new SubjectData(userDomainName,SomeEvent.Time));
            change.ObjectPath = ObjectPath;
            change.ChangeType = ChangeTypeValue;
            change.ObjectType = ObjectTypeValue;

            // The detail objects themselves are added to the change, not copies made here.
            foreach (IScDetail detail in this.DetailsList)
                change.Details.Add(detail);

            // Id 4781 has no case in AnalyzeEvent, so the base change carries no object path of
            // its own. It is cloned into four changes, in this order: a user Add and a group Add
            // under the new name in Target, then a user Delete and a group Delete under
            // OldUserName. Each name is therefore covered both as a user and as a group.
            if (SomeEvent.EventId == 4781)
            {
                ScEvent changeUserRename = (ScEvent)change.Clone();
                changeUserRename.ChangeType = ChangeType.Add;
                changeUserRename.ObjectType = StringEntities.User;
                changeUserRename.ObjectPath = this.GetObjectPath(StringEntities.LocalUser, SomeEvent.Target);

                ScEvent changeGroupRename = (ScEvent)change.Clone();
                changeGroupRename.ChangeType = ChangeType.Add;
                changeGroupRename.ObjectType = StringEntities.Group;
                changeGroupRename.ObjectPath = this.GetObjectPath(StringEntities.LocalGroup, SomeEvent.Target);

                ScEvent changeUserRemove = (ScEvent)change.Clone();
                changeUserRemove.ChangeType = ChangeType.Delete;
                changeUserRemove.ObjectType = StringEntities.User;
                changeUserRemove.ObjectPath = this.GetObjectPath(StringEntities.LocalUser, SomeEvent.OldUserName);

                ScEvent changeGroupRemove = (ScEvent)change.Clone();
                changeGroupRemove.ChangeType = ChangeType.Delete;
                changeGroupRemove.ObjectType = StringEntities.Group;
                changeGroupRemove.ObjectPath = this.GetObjectPath(StringEntities.LocalGroup, SomeEvent.OldUserName);

                EventList.Add(changeUserRename);
                EventList.Add(changeGroupRename);
                EventList.Add(changeUserRemove);
                EventList.Add(changeGroupRemove);
            }
            else
            {
                // Every other id yields exactly one change, built from what AnalyzeEvent set.
                EventList.Add(change);
            }

            return EventList;
        }

        /// <summary>
        /// Create the path to the object.
        /// </summary>
        /// <param name="type">Object type.</param>
        /// <param name="name">Object name.</param>
        /// <returns>Path to the object.</returns>
        private string GetObjectPath(string type, string name)
        {
            return string.Format(@"ActiveDirectory://{0}/{1}", type, name);
        }
    }
}
