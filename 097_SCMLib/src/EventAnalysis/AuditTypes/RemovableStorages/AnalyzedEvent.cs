/*
 * Turns a removable-device event into a single "create" change. AnalyzeEvent fills in the change
 * type, object type and both paths from the device ID, and ConvertToChange packages them into an
 * ScEvent with one who/when entry and the analyzed details, so it depends on AnalyzeEvent having
 * run.
 */
using System;
using SCMLib.EventAnalysis.Events;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.AuditTypes.RemovableStorages
{
	[Serializable]
	class AnalyzedEvent : AnalyzedEventBase<DeviceEvent>
	{
		public AnalyzedEvent(DeviceEvent e) : base(e)
		{
		}


		#region Constants
		internal const string ObjectType = "Removable Storage Media";
        internal const string ObjectPathPrefix = "Removable Storages";
		#endregion

		#region Fields
        private string objectPathUi;
		private string objectPath;
		#endregion

		#region Properties
		public override string ObjectPath { get { return this.objectPath; } }
		#endregion
		#region Methods
		protected override void AnalyzeEvent()
		{
            this.ChangeTypeValue = ChangeType.Create;
			this.ObjectTypeValue = AnalyzedEvent.ObjectType;
			// Example: DeviceId "ABC" gives ObjectPath "Removable Storages\ABC", while
			// objectPathUi keeps the bare "ABC".
			this.objectPath = string.Format("{0}\\{1}", AnalyzedEvent.ObjectPathPrefix, this.SomeEvent.DeviceId);
            this.objectPathUi = this.SomeEvent.DeviceId;
		}
        /// <summary>
        /// The one SubjectData sets only accuracies and the event time; no user is filled in here.
        /// The detail objects are added by reference, not copied.
        /// </summary>
        public ScEvent ConvertToChange()
        {
            //who when
            SubjectData who = new SubjectData()
                                    {
                                        WhoAccuracy = PropertyAccuracy.Precise,
                                        WhenAccuracy = PropertyAccuracy.Receiving,
                                        When = SomeEvent.Time
                                    };
            ScEvent scEvent = new ScEvent
            {
                ObjectPath = this.ObjectPath,
                ObjectPathLocal = this.objectPathUi,
                ChangeType = this.ChangeTypeValue,
                ObjectType = this.ObjectTypeValue,
            };
            scEvent.WhoData.Add(who);

            foreach (IScDetail detail in this.DetailsList)
            {
                scEvent.Details.Add(detail);
            }

            return scEvent;
        }
		#endregion
	}
}
