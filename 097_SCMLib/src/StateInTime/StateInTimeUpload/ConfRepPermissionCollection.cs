/*
 * Keeps an ordered list of permissions behind ICollection, passing Add, Remove, Contains, CopyTo
 * and enumeration straight to an inner Collection. Equality and hashing look only at each entry's
 * ObjectGuid and its two masks, ignoring Id and Name, so two collections with matching rights
 * compare equal whatever their ids or order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepPermissionCollection : IConfRepPermissionCollection, ICollection<IConfRepPermission>, IEnumerable<IConfRepPermission>, IEnumerable
	{
		private readonly Collection<IConfRepPermission> _permissions = new Collection<IConfRepPermission>();

		/// <summary>
		/// Zero marks the hash as not yet computed.
		/// </summary>
		private int _hashCode;

		private long _id;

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

		public int Count => _permissions.Count;

		public bool IsReadOnly => false;

		public ConfRepPermissionCollection()
		{
		}

		public void Add(IConfRepPermission item)
		{
			_permissions.Add(item);
		}

		public void Clear()
		{
			_permissions.Clear();
		}

		public bool Contains(IConfRepPermission item)
		{
			return _permissions.Contains(item);
		}

		public void CopyTo(IConfRepPermission[] array, int arrayIndex)
		{
			_permissions.CopyTo(array, arrayIndex);
		}

		public bool Remove(IConfRepPermission item)
		{
			return _permissions.Remove(item);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _permissions.GetEnumerator();
		}

		public IEnumerator<IConfRepPermission> GetEnumerator()
		{
			return _permissions.GetEnumerator();
		}

		public override bool Equals(object obj)
		{
			if (obj is ConfRepPermissionCollection collection)
			{
				return Equals(collection);
			}
			return false;
		}

		/// <summary>
		/// Checks counts first, then for each entry here takes the first entry in the other
		/// collection with the same ObjectGuid and requires both masks to match. Order is ignored,
		/// and entries here that repeat a GUID are all compared against that same first match.
		/// </summary>
		public bool Equals(ConfRepPermissionCollection collection)
		{
			if (collection.Count != Count)
			{
				return false;
			}
			foreach (IConfRepPermission permission in this)
			{
				IConfRepPermission conrPerm = collection.FirstOrDefault((IConfRepPermission a) => a.ObjectGuid == permission.ObjectGuid);
				if (conrPerm == null || permission.GrantedAccessMask != conrPerm.GrantedAccessMask || permission.GrantedDenyMask != conrPerm.GrantedDenyMask)
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			// XOR makes the result independent of order. It can also come out 0, for an empty
			// collection or when two entries with identical fields cancel each other, and in that
			// case the hash is recomputed on every call.
			if (_hashCode == 0)
			{
				foreach (IConfRepPermission permission in this)
				{
					_hashCode ^= permission.GrantedAccessMask.GetHashCode();
					_hashCode ^= permission.GrantedDenyMask.GetHashCode();
					_hashCode ^= permission.ObjectGuid.GetHashCode();
				}
			}
			return _hashCode;
		}
	}
}
