/*
 * Holds an audited system's identifier, its state-in-time manager and its update-command
 * subscription as one mutable record, where each property just stores or returns its field.
 */
namespace SCMLib.StateInTime.StorageAudit
{
    internal class AuditedSystemStateInTimeManagerService
    {
       
        private string auditedSystemId;

       
        private IAuditedSystemStateInTimeManager auditedSystemSitManager;

        private UpdateStateInTimeCommandSubscription updateCommandSubscription;

        /// <summary>
        /// Setters accept any value, null included, and nothing keeps the identifier consistent
        /// with the manager or subscription.
        /// </summary>
        public string AuditedSystemId
        {
            get
            {
                return auditedSystemId;
            }
            set
            {
                auditedSystemId = value;
            }
        }

        public IAuditedSystemStateInTimeManager AuditedSystemSitManager
        {
            get
            {
                return auditedSystemSitManager;
            }
            set
            {
                auditedSystemSitManager = value;
            }
        }



        public UpdateStateInTimeCommandSubscription UpdateCommandSubscription
        {
            get
            {
                return updateCommandSubscription;
            }
            set
            {
                // Replacing the subscription only swaps the reference, and the previous object is
                // left untouched here.
                updateCommandSubscription = value;
            }
        }
    }
}
