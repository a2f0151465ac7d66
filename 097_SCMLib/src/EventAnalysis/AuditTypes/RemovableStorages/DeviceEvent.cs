/*
 * Wraps an XML event log entry and reads its DeviceId data node. The constructor parses right
 * away, and SetLine parses again only when the new line passes IsValidEvent. The shared validator
 * accepts only event 218 from source "DriverFrameworks-UserMode".
 */
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes.RemovableStorages
{
	class DeviceEvent : XmlEventBase
    {
        #region Ctor
        public DeviceEvent(XmlEventBase evt)
            : base(evt)
        {
            Parse();
        }
        #endregion

        #region Fields
        /// <summary>
        /// Static, so one validator instance serves all DeviceEvents and callers check events
        /// before building them.
        /// </summary>
        protected static EventValidator validator = new DeviceEventValidator();
        #endregion

        #region Properties        
        public static EventValidator Validator
        {
            get { return DeviceEvent.validator; }
        }
        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }
        }
        #endregion

        #region Methods

        public override void SetLine(string eventInfo)
        {
            base.SetLine(eventInfo);

            if (!this.IsValidEvent())
            {
                return;
            }

            this.Parse();
        }
        string deviceId;
        private void Parse()
        {
            // Reads the InnerText of the data node named "DeviceId" and keeps it as the device ID.
            this.deviceId = this.GetDataNodeByName("DeviceId").InnerText;
        }
        
        #endregion

        #region Nested classes

        sealed class DeviceEventValidator : SCMLib.EventAnalysis.Events.EventValidator
        {
            public DeviceEventValidator()
            {
				// Clears whatever the base constructor put in so that only the list below is
				// accepted.
				this.ValidEvents.Clear();
                
				int[] eventsId = new int[] {218};
                foreach (int evId in eventsId)
                {
                    this.ValidEvents.Add(new QualifiedEvent(evId, "DriverFrameworks-UserMode"));
                }
            }
        }
        #endregion
    }
}
