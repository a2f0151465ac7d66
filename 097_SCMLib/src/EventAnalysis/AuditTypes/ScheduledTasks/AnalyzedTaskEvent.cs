/*
 * Maps scheduled-task events to ScEvents. AnalyzeEvent sets the object type "ScheduledTask",
 * strips leading backslashes from the task name and picks a change type from the event ID.
 * ConvertToChange builds one who entry and copies the path and types, but no details. Example:
 * task "\Folder\T" gives ObjectPath "ScheduledTask\Folder\T".
 */
using System;
using SCMLib.EventAnalysis.Events;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.AuditTypes.ScheduledTasks
{
    [Serializable]
    class AnalyzedTaskEvent : AnalyzedEventBase<TaskEvent>
    {
        public AnalyzedTaskEvent(TaskEvent e) : base(e)
        {
        }

        #region Fields
        protected string taskName;
        #endregion

        #region Methods

        protected override void AnalyzeEvent()
        {
            this.ObjectTypeValue = "ScheduledTask";
            this.taskName = this.SomeEvent.TaskName.TrimStart('\\');
            // IDs not listed here leave ChangeTypeValue at whatever value it already held.
            switch (this.SomeEvent.EventId)
            {
                case 106:
                case 4698:
                    this.ChangeTypeValue = ChangeType.Create;
                    break;
                case 140:
                case 142:
                case 4700:
                case 4701:
                case 4702:
                    this.ChangeTypeValue = ChangeType.Modify;
                    break;
                case 141:
                case 4699:
                    this.ChangeTypeValue = ChangeType.Delete;
                    break;
            }
        }
        #endregion

        public override string ObjectPath
        {
            get { return string.Format("{0}\\{1}", this.ObjectTypeValue, this.taskName); }
        }
        public ScEvent ConvertToChange()
        {
            string user = null;
            ScEvent result = new ScEvent();
            // The domain-plus-user account is the fallback and is replaced when UserContext is
            // present.
            string account = this.SomeEvent.Domain + SecurityHelper.AccountSeparator + this.SomeEvent.User;
            //because UserContext for Vista and 2008 are different
            user = account;
            // A non-empty UserContext is used exactly as given for the who entry.
            if (!string.IsNullOrEmpty(this.SomeEvent.UserContext))
            {
                string _user = this.SomeEvent.UserContext;
                
                user = _user;
            }
            result.WhoData.Add(new SubjectData(user, this.SomeEvent.Time));
            result.ObjectPath = this.ObjectPath;
            result.ChangeType = this.ChangeTypeValue;
            result.ObjectType = this.ObjectTypeValue;
            return result;
        }
    }
}
