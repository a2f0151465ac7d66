/*
 * Turns a CommonAce into a flat record of access mask, kind, SID, inheritance flags and a
 * no-propagate bit. For conditional ACEs it also keeps a readable condition taken from the ACE's
 * SDDL form. The subtraction operator keeps what one record grants beyond another, and ToString
 * renders a record through a strings provider and the shared NormalizedAcl.translator.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Security.Principal;

namespace EllaVan.Parsers
{
	/// <summary>
	/// Describes access control entry
	/// </summary>
	[Serializable]
	partial class NormalizedAce
	{
		private readonly static string aceStringFmt = "{0}\n{1}{2}{3}";
		private readonly static string accessRuleFmt = "{0}: {1}\n";

		private int accessMask;

		/// <summary>
		/// Gets the access mask of the access control entry (ACE). 
		/// </summary>
		/// <value>
		/// An integer whose bits represent the access rights of the entity represented by the ACE. You can set individual rights in
		/// the access mask by using the mask values defined in the System.Security.AccessControl.FileSystemRights.
		/// </value>
		public int AccessMask
		{
			get { return accessMask; }
		}
		private void SetAccessMask(int value)
		{
			accessMask = value;
		}

		private AceKind aceType;
		public AceKind AceType
		{
			get { return aceType; }
		}
		private void SetAceType(AceKind value)
		{
			aceType = value;
		}
		private SerializableSID sid;

		/// <summary>
		/// Gets the ACE identifier. The SecurityIdentifier class is an immutable representation of a security identifier (SID).
		/// </summary>
		public SerializableSID SecurityIdentifier
		{
			get { return sid; }
		}
		private void SetSecurityIdentifier(SerializableSID value)
		{
			sid = value;
		}

		public AceFlags Flags;

		private bool noPropagate;
		public bool DoNotPropagate
		{
			get { return noPropagate; }
		}
		private void SetDoNotPropagate(bool value)
		{
			noPropagate = value;
		}
		public bool IsEmpty()
		{
			// Empty means no inheritance bits, no no-propagate bit and a zero mask; SID, kind and
			// condition are ignored.
			return Flags == (AceFlags)0 && DoNotPropagate == false && AccessMask == 0;
		}

		/// <summary>
		/// When the kinds match, this keeps the bits of a that are missing from b, e.g. 0x1F minus
		/// 0x06 gives 0x19; when the kinds differ it keeps only the shared bits. Flags and
		/// DoNotPropagate are copied from a only when they differ from b, otherwise they stay zero
		/// and false. So for the equal-flag pairs that NormalizedAcl builds, emptiness depends on
		/// the mask alone.
		/// </summary>
		public static NormalizedAce operator -(NormalizedAce a, NormalizedAce b)
		{
			NormalizedAce result = new NormalizedAce();
			if (a.AceType == b.AceType)
				result.SetAccessMask(a.AccessMask & ~(a.AccessMask & b.AccessMask));
			else
				result.SetAccessMask(a.AccessMask & b.AccessMask);
			result.SetAceType(a.AceType);
			result.SetSecurityIdentifier(a.SecurityIdentifier);
			result.contitionalPart = a.contitionalPart;
			if (a.Flags != b.Flags)
				result.Flags = a.Flags;
			if (a.DoNotPropagate != b.DoNotPropagate)
				result.SetDoNotPropagate(a.DoNotPropagate);
			return result;
		}

		/// <summary>
		/// Shallow copy: the SID object and the condition string are shared with the source.
		/// </summary>
		internal NormalizedAce Clone()
		{
			return (NormalizedAce)MemberwiseClone();
		}


		private string contitionalPart;

		public NormalizedAce(CommonAce ace)
		{
		//conditional ACE handling
			if (IsApplicationAce(ace))
			{
				// The ACE is wrapped in a one-entry ACL inside a DACL-only descriptor so the
				// framework can print its SDDL for the regex.
				var tempAcl = new RawAcl(1, 1);
				tempAcl.InsertAce(0, ace);
				try
				{
					contitionalPart = Regex.Match((new RawSecurityDescriptor(ControlFlags.DiscretionaryAclPresent, null, null, null, tempAcl)).GetSddlForm(AccessControlSections.Access),
												  @"(\(XA;[^\)]*\(@User\.[^\)]*?\)\)").Groups["cond"].Value;
				}
				catch (InvalidOperationException)
				{// No known way to retrieve conditional string from binary opaque data
					// If no SDDL can be produced, a resource text stands in for the condition.
					contitionalPart = EllaVan.Parsers.Properties.Resources.CondACEStub; //Conditional ACE 
				}
				// Each SID found in the condition has its Member_of_SID_ wrapper replaced by the
				// translated account name.
				foreach (Match m in Regex.Matches(contitionalPart, @"(S-(?:\d+-){3}.*?)\)"))
				{
					var sidString = m.Groups[1].Value;
					contitionalPart = contitionalPart.Replace(@"Member_of_SID_" + sidString + ")", NormalizedAcl.translator.Sid2Name(new SecurityIdentifier(sidString)));
				}
			}
		//-conditional ACE handling

			SetAccessMask(ace.AccessMask);
			// Audit ACEs take their audit flags as their kind, so success and failure audits get
			// distinct kinds.
			if ((ace.AceQualifier & AceQualifier.SystemAudit) == AceQualifier.SystemAudit)
				SetAceType((AceKind)ace.AuditFlags);
			else SetAceType((AceKind)ace.AceType);
			SetSecurityIdentifier((SerializableSID)ace.SecurityIdentifier);
			// Only object-inherit, container-inherit and inherit-only survive; dropping the
			// inherited bit lets inherited and explicit ACEs with the same rights compare equal.
			Flags = ace.AceFlags & (AceFlags.ObjectInherit | AceFlags.ContainerInherit | AceFlags.InheritOnly);
			// No-propagate is kept only for ACEs that also inherit to containers.
			SetDoNotPropagate((ace.PropagationFlags & PropagationFlags.NoPropagateInherit) == PropagationFlags.NoPropagateInherit
				&& (ace.AceFlags & AceFlags.ContainerInherit) == AceFlags.ContainerInherit);
		}

		private bool IsApplicationAce(CommonAce ace)
		{
			// Opaque data marks a conditional ACE when its first four bytes, read as a
			// little-endian Int32, equal the constant.
			if (ace.OpaqueLength == 0)
				return false;
			using (BinaryReader reader = new BinaryReader(new MemoryStream(ace.GetOpaque())))
			{
				return (reader.ReadInt32() == 0x78747261);
			}
		}

		private static AccessType GetAceAccessType(CommonAce ace)
		{

			if (ace.AceQualifier == AceQualifier.AccessAllowed)
				return AccessType.Allow;
			if (ace.AceQualifier == AceQualifier.AccessDenied)
				return AccessType.Deny;
			if (ace.AceQualifier == AceQualifier.SystemAudit && ace.AuditFlags == AuditFlags.Success)
				return AccessType.Success;
			if (ace.AceQualifier == AceQualifier.SystemAudit && ace.AuditFlags == AuditFlags.Failure)
				return AccessType.Failure;
			return AccessType.None;
		}

		private string InheritanceFlagsToString(ISDLocalizedStringsProvider stringsProvider)
		{
				return stringsProvider.InheritanceFlagHeader + stringsProvider.InheritanceFlagsToString(Flags);
		}

		/// <summary>
		/// Joins the inheritance and no-propagate texts with a comma, dropping whichever is empty.
		/// </summary>
		private string FullInheritanceToString(ISDLocalizedStringsProvider stringsProvider)
		{
			string StrDoNotPropagate = DoNotPropagateToString(stringsProvider);
			string StrInheritanceFlags = InheritanceFlagsToString(stringsProvider);
			if (String.IsNullOrEmpty(StrDoNotPropagate))
				return StrInheritanceFlags;
			else
				if (String.IsNullOrEmpty(StrInheritanceFlags))
					return StrDoNotPropagate; 
				else
					return StrInheritanceFlags + ", " + StrDoNotPropagate;
		}

		private string DoNotPropagateToString(ISDLocalizedStringsProvider stringsProvider)
		{
			if (DoNotPropagate)
				return stringsProvider.DoNotPropagateFlag;
			else return String.Empty;
		}

		/// <summary>
		/// The name line is blank without a SID, and the rights line appears only for a nonzero
		/// mask.
		/// </summary>
		public string ToString(ISDLocalizedStringsProvider stringsProvider)
		{
			return String.Format(aceStringFmt,
				SecurityIdentifier != null ? NormalizedAcl.translator.Sid2Name(SecurityIdentifier) : String.Empty,
				AccessMask == 0 ? String.Empty : String.Format(accessRuleFmt, AceType.ToString(stringsProvider), stringsProvider.AccessMaskToString(AccessMask)),
				FullInheritanceToString(stringsProvider),
				!String.IsNullOrEmpty(contitionalPart) ? "[" + contitionalPart + "]" : String.Empty);
		}
	}
}
