/*
 * Serializable server entry whose equality rests only on ItemKey, so Equals, GetHashCode and the
 * == and != operators agree; Path and SqlId never affect comparison.
 */
using System;

using Ellavan.SQLA.Collector.Configuration.Host.Common;
using Ellavan.SQLA.Collector.Common;
using Ellavan.SQLA.Helper.CS.Configuration;

namespace Ellavan.SQLA.Collector.Configuration.Host.Common
{
	[Serializable]
	public class ServerItem : IItemLocation, IEquatable<ServerItem>
	{
		#region Fields
		private ItemKey itemKey;
		private string path;
		private string sqlId;
		#endregion

		#region Properties

		public ItemKey ItemKey
		{
			get { return itemKey; }
			set { itemKey = value; }
		}

		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		public string SqlId
		{
			get { return sqlId; }
			set { sqlId = value; }
		}
		#endregion
		public override string ToString()
		{
			return string.Format("{0}, SqlId={1}, path={2}", ItemKey, SqlId, Path);
		}

		public bool Equals(ServerItem other)
		{
			if (other == null)
				return false;
			// An item without a key equals nothing, not even itself, because this returns false
			// before any key comparison.
			if (ItemKey == null || other.ItemKey == null)
				return false;
			return this.ItemKey.Equals(other.ItemKey);
		}

		public override bool Equals(object obj)
		{

			if (!(obj is ServerItem))
				return false;
			return Equals((ServerItem)obj);
		}

		public override int GetHashCode()
		{
			// A null key hashes to 0, which matches Equals never treating keyless items as equal.
			return ItemKey == null ? 0 : ItemKey.GetHashCode();
		}
		public static bool operator ==(ServerItem left, ServerItem right)
		{
			// Casting to object keeps this check from calling the operator again; with a null side
			// the result is true only when both are null.
			if ((object)left == null || (object)right == null)
				return object.Equals(left, right);
			return left.Equals(right);
		}

		public static bool operator !=(ServerItem left, ServerItem right)
		{
			return !(left == right);
		}
	}
}
