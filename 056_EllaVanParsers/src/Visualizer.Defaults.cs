using System;
using System.Security.AccessControl;
using System.Security.Principal;
using EllaVan.Parsers.Properties;

namespace EllaVan.Parsers
{
	public partial class SDVisualizer
	{
		/// <summary>
		/// Standard access rights of the access mask
		/// </summary>
		[Flags]
		public enum StandardRights
		{
			READ_CONTROL = 0x00020000,
			WRITE_DAC = 0x00040000,
			WRITE_OWNER = 0x00080000,
		}

		/// <summary>
		/// File and directory specific access rights of the access mask
		/// </summary>
		[Flags]
		public enum FileDirectoryRights
		{
			FILE_READ_DATA = 0x0001,
			FILE_WRITE_DATA = 0x0002,
		}

		private SDVisualizer()
		{ }
	}

	partial class NormalizedAce
	{
		private NormalizedAce()
		{ }
	}

	/// <summary>
	/// Translates a SID to the account name, or to the SID string when it has no account
	/// </summary>
	public class DefaultIdentityTranslator : IIdentityTranslator
	{
		public string Sid2Name(SecurityIdentifier sid)
		{
			try
			{
				return sid.Translate(typeof(NTAccount)).Value;
			}
			catch (IdentityNotMappedException)
			{
				return sid.Value;
			}
		}
	}

	/// <summary>
	/// Strings from the resources of this assembly; access masks are named by the rights enumeration
	/// </summary>
	public class DefaultStringsFromResources : ISDLocalizedStringsProvider
	{
		private readonly Type rightsType;

		public DefaultStringsFromResources(Type rightsType)
		{
			this.rightsType = rightsType;
		}

		public virtual string AccessMaskToString(int mask)
		{
			return Enum.ToObject(rightsType, mask).ToString();
		}

		public virtual string PermissionsTitle { get { return Resources.PermissionsTitle; } }
		public virtual string AllowInheritPropagate { get { return Resources.AllowInheritPropagate; } }
		public virtual string Permissions { get { return Resources.Permissions; } }
		public virtual string DenyInheritPropagate { get { return Resources.DenyInheritPropagate; } }
		public virtual string Auditing { get { return Resources.Auditing; } }
		public virtual string OwnerTitle { get { return Resources.OwnerTitle; } }
		public virtual string AuditTitle { get { return Resources.AuditTitle; } }
		public virtual string DoNotPropagateFlag { get { return Resources.DoNotPropagateFlag; } }
		public virtual string InheritanceFlagHeader { get { return Resources.InheritanceFlagHeader; } }

		public virtual string InheritanceFlagsToString(AceFlags flags)
		{
			if ((flags & AceFlags.InheritOnly) == AceFlags.InheritOnly)
				return Resources.InheritanceFlagsSubkeys;
			if ((flags & AceFlags.ContainerInherit) == AceFlags.ContainerInherit)
				return Resources.InheritanceFlagsBoth;
			return Resources.InheritanceFlagsKeys;
		}

		public virtual string AuditFlagsToString(AuditFlags flags)
		{
			return flags.ToString();
		}

		public virtual string AceTypeToString(AceType aceType)
		{
			return aceType.ToString();
		}
	}
}
