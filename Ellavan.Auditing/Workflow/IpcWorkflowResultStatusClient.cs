using System;
using System.IO;

namespace Ellavan.Auditing.Workflow
{
    /// <summary>How a workflow component ended.</summary>
    public enum WorkflowComponentStatus
    {
        Completed,
        Completed_Warning,
        NotCompleted_Error
    }

    /// <summary>
    /// Hands a run's result back to the process that started it through the status file that
    /// process named: one line, the status and the message.
    /// </summary>
    public class IpcWorkflowResultStatusClient
    {
        private readonly string statusFileName;

        public IpcWorkflowResultStatusClient(string statusFileName)
        {
            this.statusFileName = statusFileName;
        }

        public void SetStatus(WorkflowComponentStatus status, string message)
        {
            File.WriteAllText(statusFileName, status + "\t" + (message ?? string.Empty).Replace(Environment.NewLine, " ") + Environment.NewLine);
        }

        /// <summary>The status written to the file; Completed when nothing was written.</summary>
        public static WorkflowComponentStatus ReadStatus(string statusFileName, out string message)
        {
            message = string.Empty;
            string text = File.Exists(statusFileName) ? File.ReadAllText(statusFileName).Trim() : string.Empty;
            if (text.Length == 0)
            {
                return WorkflowComponentStatus.Completed;
            }

            string[] parts = text.Split(new[] { '\t' }, 2);
            message = parts.Length > 1 ? parts[1] : string.Empty;
            return (WorkflowComponentStatus)Enum.Parse(typeof(WorkflowComponentStatus), parts[0]);
        }
    }
}
