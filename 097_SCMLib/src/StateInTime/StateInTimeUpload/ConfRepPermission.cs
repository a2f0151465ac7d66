/*
 * Holds one permission: an id, granted access and deny masks, the GUID of the object it applies
 * to, and a name. With no constructor, each starts at 0, Guid.Empty or null.
 */
using System;

namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepPermission : IConfRepPermission
	{
		private long _id;

		/// <summary>
		/// ConfRepPermissionCollection compares and hashes entries only by this mask,
		/// GrantedDenyMask and ObjectGuid; Id and Name play no part.
		/// </summary>
		private int _grantedAccessMask;

		private int _grantedDenyMask;

		private Guid _objectGuid;

		private string _name;

		public long Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		public int GrantedAccessMask
		{
			get
			{
				return _grantedAccessMask;
			}
			set
			{
				_grantedAccessMask = value;
			}
		}

		public int GrantedDenyMask
		{
			get
			{
				return _grantedDenyMask;
			}
			set
			{
				_grantedDenyMask = value;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
			set
			{
				_objectGuid = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
	}
}
