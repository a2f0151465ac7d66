/*
 * Builds the change record for one computer-state event. AnalyzeEvent sets the services-config
 * object type, a MODIFIED change and the who-accuracy, and adds state-change details according to
 * the event id. The ComputerState conveyer may then set Who and add more details before it calls
 * ConvertToChange. ConvertToChange fills the subject according to WhoAccuracy and puts the server
 * name into ObjectPathLocal.
 */
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.Properties;
using SCMLib.WMIObjects;

namespace SCMLib.EventAnalysis.AuditTypes.ComputerState
{
	internal class ComputerStateAnalyzedEvent : AnalyzedEventBase<ComputerStateEvent>
	{
		private string m_who;
		private PropertyAccuracy m_whoAccuracy;
		private string m_serverName;

		private string m_hierarchicalObjectID = Constants.SERVICES_CONFIG_OBJ_ID;

		public ComputerStateAnalyzedEvent(ComputerStateEvent eventToAnalyse, string serverName) : base(eventToAnalyse)
		{
			SetServerName(serverName);
		}

		public string Who { get => m_who; set => m_who = value; }

		public PropertyAccuracy WhoAccuracy { get => m_whoAccuracy; set => m_whoAccuracy = value; }

		private string GetServerName() => m_serverName;

		private void SetServerName(string serverName)
		{
			m_serverName = serverName;
		}

		public override string ObjectPath => m_hierarchicalObjectID;

        protected override void AnalyzeEvent()
		{
			ObjectTypeValue = Constants.SERVICES_CONFIG_OBJ_TYPE;
			ChangeTypeValue = ChangeType.MODIFIED;
			// ABSENT stays in place for any id not listed, including 6006, so its subject has no
			// user unless the conveyer sets one.
			WhoAccuracy = PropertyAccuracy.ABSENT;

			switch(SomeEvent.EventId)
			{
				case 1074:
				case 1075:
					WhoAccuracy = PropertyAccuracy.ABSOLUTE;
					break;
				case 6005:
					var detail = new PropertyChange();
					detail.Name = Resources.ServiceStateChanged;
					detail.NewValue = Resources.ServiceStateRunning;
					AddDetails(detail);
					WhoAccuracy = PropertyAccuracy.NOT_APPLICABLE;
					break;
				case 6006:
					detail = new PropertyChange();
					detail.Name = Resources.ServiceStateChanged;
					detail.NewValue = Resources.From_To_ServiceStateRunning;
					AddDetails(detail);
					break;
				case 6008:
					detail = new PropertyChange();
					detail.Name = Resources.ServiceStateChanged;
					detail.NewValue = Resources.From_To_ServiceStateRunning;
					AddDetails(detail);

					PropertyNameChange detailComment = new PropertyNameChange();
					detailComment.Name = Resources.ShuttingDown;
					AddDetails(detailComment);

					detailComment = new PropertyNameChange();
					// Appends the shutdown time built by ComputerStateEvent, which is null when
					// its parts were missing.
					detailComment.Name = Resources.Received + SomeEvent.ShutDownTime;
					AddDetails(detailComment);

					WhoAccuracy = PropertyAccuracy.NOT_APPLICABLE;
					break;
				default:
					break;
			}

		}

		internal ScEvent ConvertToChange()
		{
			var change = new ScEvent();

			var rside = new SubjectData(string.Empty, SomeEvent.Time)
			{
				WhoAccuracy = WhoAccuracy
			};
			// ABSOLUTE copies Who, NOT_APPLICABLE uses the resource text, and any other value
			// leaves the subject as it was built, with an empty name.
			switch (WhoAccuracy)
			{
				case PropertyAccuracy.ABSOLUTE:
					rside.Who = Who;
					break;
				case PropertyAccuracy.NOT_APPLICABLE:
					rside.Who = Resources.NotApplicable;
					break;
				default:
					break;
			}
			rside.WhenAccuracy = PropertyAccuracy.ABSOLUTE;

			change.WhoData.Add(rside);
			change.ObjectPath = ObjectPath;

			// Carries the server name passed to the constructor.
			change.ObjectPathLocal = GetServerName();

			foreach (var detail in DetailsList)
			{
				change.Details.Add(detail);
			}

			change.ChangeType = ChangeTypeValue;
			change.ObjectType = ObjectTypeValue;

			return change;
		}

		/// <summary>
		/// Exposed as internal so that the ComputerState conveyer can add the reason detail from
		/// outside the class.
		/// </summary>
		internal new void AddDetails(IScDetail det)
		{
			base.AddDetails(det);
		}
	}

}
