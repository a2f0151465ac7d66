/*
 * Bundles the inputs for one pass of change processing (server name, display info, record filter,
 * two identifiers and a UI name) as plain get/set properties that store whatever is assigned, with
 * no validation or defaults beyond the field types.
 */
using Ellavan.WSA.Common;
using System;

namespace Ellavan.WSA.ChangesProcessing
{
    public class ChangesData
    {
        private string server;
        private ItemDisplayInfo displayInfo;
        /// <summary>
        /// Filter object for activity records; it is stored as given and stays null if never set.
        /// </summary>
        private IActivityRecordOmit filter;
        /// <summary>
        /// Value-type Guid fields, so an unset identifier holds default(Guid) rather than null.
        /// </summary>
        private Guid auditSystemGuid;
        private Guid managedObjectGuid;
        private string managedObjectUiName;

        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        public ItemDisplayInfo DisplayInfo
        {
            get { return displayInfo; }
            set { displayInfo = value; }
        }

        public IActivityRecordOmit Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        public Guid AuditSystemGuid
        {
            get { return auditSystemGuid; }
            set { auditSystemGuid = value; }
        }

        public Guid ManagedObjectGuid
        {
            get { return managedObjectGuid; }
            set { managedObjectGuid = value; }
        }

        public string ManagedObjectUiName
        {
            get { return managedObjectUiName; }
            set { managedObjectUiName = value; }
        }
    }
}
