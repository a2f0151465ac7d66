/*
 * Turns a file-access audit record on a scheduled-task file into a change record. AnalyzeEvent
 * derives the task name and change type from the record's object name and effective access mask,
 * ObjectPath joins the object type and task name, and ConvertToChange packs these together with
 * the acting account and the event time into an ScEvent.
 */
using System;
using Ellavan.Win32Api;
using System.IO;
using System.Linq;
using SCMLib.EventAnalysis.Events.ObjectAccess.FileAccess;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
namespace SCMLib.EventAnalysis.AuditTypes.ScheduledTasks
{
    [Serializable]
    public class AnalyzedW2k3TaskEvent : AnalyzedEventBase<FileEvent>
    {
        public AnalyzedW2k3TaskEvent(FileEvent e) : base(e)
        {
        }

        /// <summary>
        /// Starts as the full object name and is shortened to the bare file name only when the path
        /// matches the task-folder pattern.
        /// </summary>
        protected string taskName;

        protected override void AnalyzeEvent()
        {
            DirectoryInfo directoryOfFile = null;
            this.ObjectTypeValue = "job";
            this.taskName = SomeEvent.ObjectName;
            try
            {
                // If this call throws, for example on an empty or malformed path, the catch below
                // traces the exception and taskName keeps the full object name.
                var directoryInfo = Directory.GetParent(this.taskName);
                if (directoryInfo != null)
                {
                    directoryOfFile = directoryInfo;
                }

                if (directoryOfFile != null)
                {
                    string directory = directoryOfFile.Name;
                    string extension = Path.GetExtension(this.taskName);

                    // Both tests are case-insensitive. For "C:\Windows\Tasks\Backup.job" the
                    // parent is "Tasks" and the extension is ".job", so the name becomes "Backup".
                    // A ".job" file in any other folder keeps its full path.
                    if (String.Equals(directory, "Tasks", StringComparison.OrdinalIgnoreCase)
                        &&
                        String.Equals(extension, ".job", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        this.taskName = Path.GetFileNameWithoutExtension(this.taskName);
                    }
                }

            }
            catch (Exception ex)
            {

                Tracer.TraceFormatInfo("EXCEPTION {0} \r\n {1}", this.taskName, ex);
            }
            // Create
            if (Funcs.HasAnyOfFlags((Win32Unicode.AccessMask)SomeEvent.EffectiveMask,
                Win32Unicode.AccessMask.Append, Win32Unicode.AccessMask.Write, Win32Unicode.AccessMask.WriteEA,
                Win32Unicode.AccessMask.WriteAttributes, Win32Unicode.AccessMask.WriteDac,
                Win32Unicode.AccessMask.WriteOwner
                ))
            {
                this.ChangeTypeValue = DatabaseManagement.ChangeType.Create;
            }
            else
            {
                // Delete
                if (
                    Funcs.HasAnyOfFlags((Win32Unicode.AccessMask)SomeEvent.EffectiveMask, Win32Unicode.AccessMask.Delete, Win32Unicode.AccessMask.DeleteChild)
                    )
                {
                    this.ChangeTypeValue = DatabaseManagement.ChangeType.Delete;
                }
                else
                {
                    // Access
                    if (SomeEvent.EffectiveMask != 0)
                    {
                        this.ChangeTypeValue = DatabaseManagement.ChangeType.Access;
                    }
                }
            }
        }

        public override string ObjectPath
        {
            get { return String.Format("{0}://{1}", this.ObjectTypeValue, this.taskName); }
        }

        public ScEvent ConvertToChange()
        {
            string who = null;
            var result = new ScEvent();
            // The subject is the domain and user joined with a backslash and then unescaped. It
            // goes in as a single SubjectData stamped with the event time.
            who = Funcs.UnescapeString(SomeEvent.Domain + @"\" + SomeEvent.User);
            result.WhoData.Add(new SubjectData(who, SomeEvent.Time));
            result.ObjectPath = this.ObjectPath;
            result.ChangeType = this.ChangeTypeValue;
            result.ObjectType = this.ObjectTypeValue;
            return result;
        }
    }
}
