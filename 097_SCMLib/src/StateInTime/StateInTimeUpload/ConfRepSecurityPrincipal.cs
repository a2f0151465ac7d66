/*
 * Describes one security principal by a numeric id, a Windows SecurityIdentifier, a GUID, a name
 * and a name type. It has no constructor, so until set SID and Name are null, Guid is Guid.Empty,
 * the id is 0 and Type holds its enum's zero value.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepSecurityPrincipal : IConfRepSecurityPrincipal
	{
		private long _securityNameId;

		private System.Security.Principal.SecurityIdentifier _securityIdentifier;

		private System.Guid _securityGuid;

		private string _securityName;

		private ConfRepSecurityNameType _securityNameType;

		public long SecurityNameId
		{
			get
			{
				return _securityNameId;
			}
			set
			{
				_securityNameId = value;
			}
		}

		public System.Security.Principal.SecurityIdentifier SID
		{
			get
			{
				return _securityIdentifier;
			}
			set
			{
				_securityIdentifier = value;
			}
		}

		public System.Guid Guid
		{
			get
			{
				return _securityGuid;
			}
			set
			{
				_securityGuid = value;
			}
		}

		public string Name
		{
			get
			{
				return _securityName;
			}
			set
			{
				_securityName = value;
			}
		}

		public ConfRepSecurityNameType Type
		{
			get
			{
				return _securityNameType;
			}
			set
			{
				_securityNameType = value;
			}
		}
	}
}
