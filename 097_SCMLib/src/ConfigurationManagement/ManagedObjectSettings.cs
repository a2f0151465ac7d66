namespace SCMLib.ConfigurationManagement {
	using System;
	using System.Collections.Generic;
	using Impersonation;
	using TaskInfo.Version3;

	/// <summary>
	/// represents the managed object.
	/// </summary>
	[Serializable]
	public class ManagedObjectSettings {
		/// <summary>
		/// container to hold credentials for monitoring the object
		/// </summary>
		AccountInfo objectAccountInfo;
		/// <summary>
		/// Flag which specifies wether audit is enabled or not for this object
		/// </summary>
		bool enableAudit;
		/// <summary>
		/// Attachment compression.
		/// </summary>
		bool blCompress;
		/// <summary>
		/// Attachment inclusion.
		/// </summary>
		bool blIsEmailAttachment;
		/// <summary>
		/// Specifies if to search group membership for users.
		/// </summary>
		bool membershipEnabled;
		/// <summary>
		/// Email addresses to receive situation report about this object.
		/// </summary>
		List<string> emailAddressList = new List<string>();
		/// <summary>
		/// Guid of the object.
		/// </summary>
		string strNameGuid;
		/// <summary>
		/// Name of the object.
		/// </summary>
		string strNameUi;
		/// <summary>
		/// Reporting settings.
		/// </summary>
		ReportingSettings reportingSettings;
		/// <summary>
		/// Gets or sets account info.
		/// </summary>
		/// <value>Account info.</value>
		public AccountInfo AccountInfo {
			// No validation or copying takes place; a null value is stored as is and returned
			// later.
			get { return objectAccountInfo; }
			set { objectAccountInfo = value; }
		}

		/// <summary>
		/// Gets or sets attachment compression.
		/// </summary>
		/// <value><c>true</c> if compression is enabled; otherwise; <c>false</c>.</value>
		public bool CompressAttachment {
			get { return blCompress; }
			set { blCompress = value; }
		}

		/// <summary>
		/// Gets email addresses.
		/// </summary>
		/// <value>Email addresses.</value>
		public List<string> EmailAddressList
		{
            get
            {
                // Returns the live list rather than a copy, so callers add and remove recipients
                // directly; there is no setter, so the list is never replaced and never null after
                // construction.
                return emailAddressList;
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether audit enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if audit enabled; otherwise, <c>false</c>.
		/// </value>
		public bool EnableAudit {
			// Plain flag storage; nothing in this class reacts to a change, so consumers must read
			// it each time it matters.
			get { return enableAudit; }
			set { enableAudit = value; }
		}

		/// <summary>
		/// Gets or sets attachment inclusion.
		/// </summary>
		/// <value>
		/// <c>true</c> if include attachment; otherwise, <c>false</c>.
		/// </value>
		public bool IsEmailAttachment {
			get { return blIsEmailAttachment; }
			set { blIsEmailAttachment = value; }
		}

		/// <summary>
		/// Gets or sets a value specifying whether to search group membership for users.
		/// </summary>
		/// <value>
		/// <c>true</c> if search is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool MembershipEnabled {
			get { return membershipEnabled; }
			set { membershipEnabled = value; }
		}

		/// <summary>
		/// Gets or sets the guid of the object.
		/// </summary>
		/// <value>Object guid.</value>
		public string NameGuid {
			// Stored as a string without any format check.
			get { return strNameGuid; }
			set { strNameGuid = value; }
		}

		/// <summary>
		/// Gets or sets the name of the object.
		/// </summary>
		/// <value>Object name.</value>
		public string NameUi {
			get { return strNameUi; }
			set { strNameUi = value; }
		}

		/// <summary>
		/// Gets or sets reporting settings.
		/// </summary>
		/// <value>Reporting settings.</value>
		public ReportingSettings ReportingSettings {
			// May be null until assigned, since the field has no initializer.
			get { return reportingSettings; }
			set { reportingSettings = value; }
		}
	}
}
