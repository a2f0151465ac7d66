using System;
using System.Security.AccessControl;

namespace EllaVan.Parsers
{
	/// <summary>
	/// Kind of a normalized ACE: the ACE type of a DACL entry, or the audit flags of a SACL entry
	/// </summary>
	[Serializable]
	public struct AceKind
	{
		private readonly bool isAudit;
		private readonly int value;

		private AceKind(bool isAudit, int value)
		{
			this.isAudit = isAudit;
			this.value = value;
		}

		public static explicit operator AceKind(AceType aceType)
		{
			return new AceKind(false, (int)aceType);
		}

		public static explicit operator AceKind(AuditFlags auditFlags)
		{
			return new AceKind(true, (int)auditFlags);
		}

		public static bool operator ==(AceKind a, AceKind b)
		{
			return a.isAudit == b.isAudit && a.value == b.value;
		}

		public static bool operator !=(AceKind a, AceKind b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is AceKind && this == (AceKind)obj;
		}

		public override int GetHashCode()
		{
			return isAudit ? ~value : value;
		}

		public string ToString(ISDLocalizedStringsProvider stringsProvider)
		{
			if (isAudit)
				return stringsProvider.AuditFlagsToString((AuditFlags)value);
			return stringsProvider.AceTypeToString((AceType)value);
		}
	}
}
