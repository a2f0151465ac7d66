/*
 * Pairs one security principal with a permission collection, plus flags for inheritance and
 * calculation, an integer flag value and an entry type. The principal and the collection are
 * created with the entry, so neither is null unless SecurityPrincipal is later set to null.
 */
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepSecurityEntry : IConfRepSecurityEntry
	{
		private IConfRepSecurityPrincipal _securityPrincipal = new ConfRepSecurityPrincipal();

		/// <summary>
		/// Readonly and exposed without a setter; permissions are added to this one collection
		/// rather than replacing it.
		/// </summary>
		private readonly IConfRepPermissionCollection _permissions = new ConfRepPermissionCollection();

		private bool _inherited;

		private int _accessPropertyCategoryFlagValue;

		private bool _calculated;

		private ConfRepSecurityEntryType _securityEntryType;

		public IConfRepSecurityPrincipal SecurityPrincipal
		{
			get
			{
				return _securityPrincipal;
			}
			set
			{
				_securityPrincipal = value;
			}
		}

		public IConfRepPermissionCollection Permissions => _permissions;

		public bool Inherited
		{
			get
			{
				return _inherited;
			}
			set
			{
				_inherited = value;
			}
		}

		public int PropertyFlagValue
		{
			get
			{
				return _accessPropertyCategoryFlagValue;
			}
			set
			{
				_accessPropertyCategoryFlagValue = value;
			}
		}

		public bool Calculated
		{
			get
			{
				return _calculated;
			}
			set
			{
				_calculated = value;
			}
		}

		public ConfRepSecurityEntryType Type
		{
			get
			{
				return _securityEntryType;
			}
			set
			{
				_securityEntryType = value;
			}
		}

		public ConfRepSecurityEntry()
		{
		}

		/// <summary>
		/// Adds each given permission in order; a null sequence throws from the foreach.
		/// </summary>
		public ConfRepSecurityEntry(IEnumerable<IConfRepPermission> permissions)
		{
			foreach (IConfRepPermission permission in permissions)
			{
				Permissions.Add(permission);
			}
		}
	}
}
