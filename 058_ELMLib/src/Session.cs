/*
 * Describes one event-log collection session: when it was generated, its status and error text,
 * and the computers with per-log results gathered into it. AddRecord is how results arrive: it
 * finds or creates the Computer by name and appends a LogStatusString whose status is derived from
 * the error code. Several interface members return fixed values and carry XmlIgnore, so only the
 * read-write properties are stored when the session is serialized to XML.
 */
using System;
using System.Xml.Serialization;

using sessioninterfaces;
using System.Collections.Generic;

// !!!!!!!!!!   Session doesn't guarantee thread safety. So, it is necessary to apply special mechanism to change and serialize/deserialize nodes' and sessions' objects
namespace ELMLib
{
	#region Session Items

	public class Session : IChangeReporterSession
	{
		private DateTime dateTimeGenerated;
		private string description;
		private string errorText;
		private bool isHiddenSession;
		private List<Computer> computers = new List<Computer>();
		private ELM_Methods.QuietReporingFile quietReportingParams;
		private string managedObjectName = String.Empty;
		private SessionStatus status;

		public Session()
		{
		}

		public List<Computer> Computers
		{
			get { return computers; }
			set { computers = value; }
		}

		public bool IsHiddenSession
		{
			get { return isHiddenSession; }
			set { isHiddenSession = value; }
		}

		public ELM_Methods.QuietReporingFile QuietReportingParams
		{
			get { return quietReportingParams; }
			set { quietReportingParams = value; }
		}

		public String ManagedObjectName
		{
			get { return managedObjectName; }
			set { managedObjectName = value; }
		}

		#region IChangeReporterSession Members

		public string Name
		{
			get
			{
				// Name is computed from DateTimeGenerated in local time, long date then long time,
				// so the empty setter discards any assigned or deserialized value.
				DateTime dt = dateTimeGenerated.ToLocalTime();
				return dt.ToLongDateString() + " " + dt.ToLongTimeString();
			}
			set { /*Do nothing*/}
		}

		[XmlIgnore]
		public eSessionProvider Provider
		{
			get { return eSessionProvider.espEventManager; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public SessionStatus Status
		{
			get { return status; }
			set { status = value; }
		}

		public string ErrorText
		{
			get { return errorText; }
			set { errorText = value; }
		}

		[XmlIgnore]
		public string ManagedObjectType
		{
			get { return "EventLog"; }
		}

		public DateTime DateTimeGenerated
		{
			get { return dateTimeGenerated; }
			set { dateTimeGenerated = value; }
		}

		[XmlIgnore]
		public ProviderParameterStyle ParameterStyle
		{
			get { return ProviderParameterStyle.ppsCompCollectionELM; }
		}

		[XmlIgnore]
		public Object ProviderInnerObject
		{
			get { return this; }
			set { throw new Exception("Must be implemented. Method called not yet implemented"); }
		}
		#endregion

		public void AddRecord(string strEventFileName, string errorTextDump, string computerName, string strEventLog, int errorCode)
		{
			// Computers are matched by exact, case-sensitive Name; an unknown name adds a new
			// Computer described as "Discovered".
			Computer comp = computers.Find(c => c.Name == computerName);
			if (comp == null)
			{
				comp = new Computer();
				comp.Name = computerName;
				comp.Description = "Discovered";
				computers.Add(comp);
			}		
			
			var logStatusString = new LogStatusString();
			logStatusString.Name = strEventLog;
			logStatusString.ErrorText = errorTextDump;
			logStatusString.ErrorCode = errorCode;
			logStatusString.DumpFile = strEventFileName;
            // Status follows the code: 0 is success, 7700 through 8000 inclusive is a warning,
            // anything else, negatives included, is an error; 7800 gives ssWarning and 8001 gives
            // ssError.
            if (logStatusString.ErrorCode == 0)
            {
                logStatusString.Status = SessionStatus.ssSuccess;
            }
            else if ((logStatusString.ErrorCode >= 7700) && (logStatusString.ErrorCode <= 8000))
            {
                logStatusString.Status = SessionStatus.ssWarning;
            }
            else
            {
                logStatusString.Status = SessionStatus.ssError;
            }


			// Entries are only appended, so repeated records for the same log name on one computer
			// all stay in LogsList.
			comp.LogsList.Add(logStatusString);
		}

	}

	#endregion
}
