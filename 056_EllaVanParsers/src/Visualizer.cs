/*
 * Renders a RawSecurityDescriptor as localized text and diffs two descriptors. SDVisualizer
 * normalizes the DACL and SACL into NormalizedAcl objects and records the owner and the
 * auto-inherit and protect bits. ToString then builds permission, audit and owner sections, taking
 * all wording from an ISDLocalizedStringsProvider and names from an IIdentityTranslator.
 * Subtracting two visualizers keeps what the left one has that the right one lacks, which ToString
 * can then print.
 */
using System;
using System.Security.AccessControl;
using EllaVan.Parsers.Properties;

namespace EllaVan.Parsers
{
	internal enum AccessType
	{
		None,
		Allow,
		Deny,
		Success,
		Failure
	}

	public interface ISDLocalizedStringsProvider
	{
		string AccessMaskToString(int mask);
		string PermissionsTitle { get; }
		string AllowInheritPropagate { get; }
		string Permissions { get; }
		string DenyInheritPropagate { get; }
		string Auditing { get; }
		string OwnerTitle { get; }
		string AuditTitle { get; }
		string DoNotPropagateFlag { get; }
		string InheritanceFlagHeader { get; }
		string InheritanceFlagsToString(AceFlags flags);
		string AuditFlagsToString(AuditFlags flags);
		string AceTypeToString(AceType aceType);
	}

	public interface IIdentityTranslator
	{
		string Sid2Name(System.Security.Principal.SecurityIdentifier sid);
	}

	public partial class SDVisualizer
	{
		private NormalizedAcl dacl;
		private NormalizedAcl sacl;
		private System.Security.Principal.SecurityIdentifier owner;
		private bool? autoinherited;
		private bool? allowInherited;
		private bool? dAclProtected;
		private bool? sAclProtected;

		public SDVisualizer(IIdentityTranslator it, RawSecurityDescriptor sddl)
		{
			// Sets the static translator shared by every NormalizedAcl and NormalizedAce, so it
			// also changes the names later printed by visualizers built earlier.
			NormalizedAcl.translator = it;
			Initialize(sddl);
		}

		public SDVisualizer(RawSecurityDescriptor sddl)
		{
			Initialize(sddl);
		}

		private void Initialize(RawSecurityDescriptor sddl)
		{
			dacl = sddl.DiscretionaryAcl != null ? new NormalizedAcl(sddl.DiscretionaryAcl) : null;
			sacl = sddl.SystemAcl != null ? new NormalizedAcl(sddl.SystemAcl) : null;
			owner = sddl.Owner;
			// True only when the auto-inherited bit is set and the protected bit is clear; a DACL
			// with both bits set yields false.
			autoinherited = new bool?((sddl.ControlFlags & (ControlFlags.DiscretionaryAclAutoInherited | ControlFlags.DiscretionaryAclProtected)) == ControlFlags.DiscretionaryAclAutoInherited);
			// Same test applied to the SACL bits.
			allowInherited = new bool? ((sddl.ControlFlags & (ControlFlags.SystemAclAutoInherited | ControlFlags.SystemAclProtected)) == ControlFlags.SystemAclAutoInherited);
			dAclProtected = new bool? ((sddl.ControlFlags & ControlFlags.DiscretionaryAclProtected) == ControlFlags.DiscretionaryAclProtected);
			sAclProtected = new bool? ((sddl.ControlFlags & ControlFlags.SystemAclProtected) == ControlFlags.SystemAclProtected);
		}

		/// <summary>
		/// Returns String representation of Security Descriptor
		/// </summary>
		/// <param name="rightsType">Enumeration, that stores required ACE access flags</param>
		/// <param name="sections">Specifies access control section of SD requited to convert</param>
		[Obsolete("Method left only for backward compatibility!")]
		public string ToString(Type rightsType, AccessControlSections sections = AccessControlSections.All)
		{
			// Builds the default resource-backed provider from the rights type and delegates to
			// the provider overload.
			return ToString(new DefaultStringsFromResources(rightsType), sections);
		}

		/// <summary>
		/// Returns String representation of Security Descriptor
		/// </summary>
		/// <param name="stringsProvider">Provider of strings in selected language</param>
		/// <param name="sections">Specifies access control section of SD requited to convert</param>
		public string ToString(ISDLocalizedStringsProvider stringsProvider, AccessControlSections sections = AccessControlSections.All)
	    {
			string ret = String.Empty;
			// A section is printed when its ACL has entries or its inherit or protect flag is set,
			// so an empty protected DACL still yields its title and the DenyInheritPropagate line.
			if ((sections & AccessControlSections.Access) != 0
				&& ((dacl != null && dacl.IsEmpty == false) || (autoinherited.HasValue && autoinherited.Value || (dAclProtected.HasValue && dAclProtected.Value))))
			{
				ret += stringsProvider.PermissionsTitle;
				// Auto-inherit takes precedence over protection, and each format string receives
				// the section word as its only argument.
				if (autoinherited.HasValue && autoinherited.Value)
				    ret += String.Format(stringsProvider.AllowInheritPropagate, stringsProvider.Permissions);
				else
					if (dAclProtected.HasValue && dAclProtected.Value)
						ret += String.Format(stringsProvider.DenyInheritPropagate, stringsProvider.Permissions);
				if(dacl != null)
					ret += dacl.ToString(stringsProvider);
			}
			if ((sections & AccessControlSections.Audit) != 0
				 && ((sacl != null && sacl.IsEmpty == false) || (allowInherited.HasValue && allowInherited.Value) || (sAclProtected.HasValue && sAclProtected.Value)))
			{
				ret += stringsProvider.AuditTitle;
				if (allowInherited.HasValue && allowInherited.Value)
					ret += String.Format(stringsProvider.AllowInheritPropagate, stringsProvider.Auditing);
				else
					if (sAclProtected.HasValue && sAclProtected.Value)
						ret += String.Format(stringsProvider.DenyInheritPropagate, stringsProvider.Auditing);
				if (sacl != null)
					ret += sacl.ToString(stringsProvider);
			}
			if ((sections & AccessControlSections.Owner) != 0 && owner != null)
				ret += stringsProvider.OwnerTitle + NormalizedAcl.translator.Sid2Name(owner);
			// Trailing newlines left by the last ACE are trimmed.
			return ret.TrimEnd('\n');
		}

		/// <summary>
		/// ACLs present on both sides are subtracted, which can yield null when nothing remains. An
		/// ACL missing from b leaves a's whole, and one missing from a stays null. Owner and flags
		/// are copied from a only when they differ from b, so a null and a false count as
		/// different.
		/// </summary>
		public static SDVisualizer operator -(SDVisualizer a, SDVisualizer b)
		{
			SDVisualizer result = new SDVisualizer();
			result.dacl = a.dacl;
			result.sacl = a.sacl;
			if (a.dacl != null && b.dacl != null)
				result.dacl = a.dacl - b.dacl;
			else if (a.dacl == null)
				result.dacl = null;

			if (a.sacl != null && b.sacl != null)
				result.sacl = a.sacl - b.sacl;
			else if (a.sacl == null)
				result.sacl = null;

			if (a.owner != b.owner)
				result.owner = a.owner;
			if(a.autoinherited != b.autoinherited)
				result.autoinherited = a.autoinherited;
			if (a.dAclProtected != b.dAclProtected)
				result.dAclProtected = a.dAclProtected;
			if (a.allowInherited != b.allowInherited)
				result.allowInherited = a.allowInherited;
			if (a.sAclProtected != b.sAclProtected)
				result.sAclProtected = a.sAclProtected;
			return result;
		}
	}
}
