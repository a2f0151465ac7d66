/*
 * Converts file-system objects and their security descriptors into configuration-reporting values:
 * converted property lists, owner and group names, and expanded DACL, SACL and share-level
 * entries. Each instance owns an AclProcessor that InitAclProcessor must create before any ACL
 * expansion, and the ownership flag set at the same time decides which descriptor sections are
 * serialized. Two surrogate SIDs drawn from the provider stand in for owner and group when real
 * ownership is left out. Every descriptor path first passes its SIDs through
 * DispatchUnknownIdentities, which adds unseen accounts to the shared AccountTable and redraws a
 * surrogate that collides with a real SID. Dispose releases the processor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

using sessioninterfaces.SRSConfigurationReporting;

using FSCRLib.UFunctions;
using FSCRLib.Common;
using FSCRLib.EventAnalysis.Locales;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.Streams.Util;
using FSCRLib.EventReporting.EventSources;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.StaticReports.Interoperability;

namespace FSCRLib.StaticReports
{
	public class ImportConverter : IDisposable
	{
		/// <summary>
		/// Null until InitAclProcessor runs; ClearAclProcessor, ComputeEffectiveAudit, the ACL
		/// branches of the ImportInfo overload and ExpandDacl all dereference it.
		/// </summary>
		AclProcessor processor;
		/// <summary>
		/// Set only by InitAclProcessor; it adds Owner and Group to the serialized sections and
		/// changes how surrogates are applied.
		/// </summary>
		bool _include_ownership;
		ISurrogateSidProvider m_SidProvider;
		/// <summary>
		/// Placeholder owner and group written into descriptors; redrawn by
		/// DispatchUnknownIdentities if it matches a SID actually found in imported data.
		/// </summary>
		SecurityIdentifier _initsid;
		/// <summary>
		/// Surrogate handed to the AclProcessor; when redrawn, the processor is told through
		/// ResetInitialSid.
		/// </summary>
		SecurityIdentifier _initsid2;
		SidResolver m_sid_resolver = new SidResolver();

		/// <summary>
		/// Filled by AddListener and exposed to derived classes through Listeners.
		/// </summary>
		Collection<IObjectImportListener> _listeners = new Collection<IObjectImportListener>();
		/// <summary>
		/// Converter for LocalizableNativeFileAttributes, used to turn a parsed attribute mask into
		/// text.
		/// </summary>
		protected TypeConverter conv = TypeDescriptor.GetConverter(typeof(LocalizableNativeFileAttributes));

		/// <summary>
		/// Draws two surrogates in order, so _initsid and _initsid2 start as distinct consecutive
		/// values from the provider.
		/// </summary>
		internal ImportConverter(ISurrogateSidProvider SidProvider)
		{
			m_SidProvider = SidProvider;
			_initsid = SidProvider.NextSurrogate();
			_initsid2 = SidProvider.NextSurrogate();
		}

		public bool IncludeOwnership
		{
			get { return _include_ownership; }
		}

		public void AddListener(IObjectImportListener ioil)
		{
			_listeners.Add(ioil);
		}

		protected Collection<IObjectImportListener> Listeners
		{
			get { return _listeners; }
		}

		public void InitAclProcessor(SitImportOptions.EffectiveDacl opt)
		{
			// An earlier processor is disposed before it is replaced, so repeated calls do not
			// leak it.
			if (processor != null)
				processor.Dispose();
			processor = new AclProcessor(_initsid2, opt.OmitTokenGroups);
			processor.EnableS4uDebugMode = opt.EnableS4uDebugMode;
			processor.StoreNullMask = opt.StoreNullMask;
			_include_ownership = opt.IncludeOwnership;
		}

		public void ClearAclProcessor()
		{
			// Needs a prior InitAclProcessor call, since processor is otherwise null.
			processor.FreeMembershipInfo();
		}

		/// <summary>
		/// Being an iterator, the null check and the conversion run only when the result is
		/// enumerated. User and Group map directly; every other account type becomes UnKnown.
		/// </summary>
		internal static IEnumerable<IConfRepSecurityName> ConvertToSecurityNames(IEnumerable<AccountData> accounts)
		{
			if (accounts == null)
			{
				throw new ArgumentNullException("accounts");
			}

			foreach (AccountData acc in accounts)
			{
				ConfRepSecurityNameType type = ConfRepSecurityNameType.UnKnown;
				switch (acc.Type)
				{
					case AccountType.User:
						type = ConfRepSecurityNameType.User;
						break;
					case AccountType.Group:
						type = ConfRepSecurityNameType.Group;
						break;
				}

				IConfRepSecurityName sn = new ConfRepSecurityName(acc.DownLevelLogonName, acc.Sid.ToString(), type);
				yield return sn;
			}
		}

		/// <summary>
		/// Builds the object's property list: permission properties are skipped, timestamps, file
		/// index and attributes are converted from hex, and the owner and group names are appended
		/// when security data is present.
		/// </summary>
		internal ICollection<IConfRepObjectPropertyValue> ConvertFSObjToObjectPropertyValue(FSObject obj, AccountTable accounts)
		{
			string propName;
			string propValue;
			string propTextualValue;

			List<IConfRepObjectPropertyValue> res = new List<IConfRepObjectPropertyValue>();
			foreach (string prop in obj.Properties)
			{
				propName = prop;
				propValue = obj.GetPropValue(propName);
				propTextualValue = propValue;
				try
				{
					if (PropertyProcessor.IsPermissionProperty(propName))
					{
						continue;
					}

					int fileAttr;
					if (propName == FSCR_Const.PROPNAME_DESCRIPTOR_CREATE_DATA ||
						propName == FSCR_Const.PROPNAME_DESCRIPTOR_LASTACCESS_DATA ||
						propName == FSCR_Const.PROPNAME_DESCRIPTOR_LASTMODIFY_DATA)
					{
						// Hex with AllowHexSpecifier is read as raw bits, so "FF" gives "255" and
						// "FFFFFFFFFFFFFFFF" gives "-1".
						propTextualValue = Int64.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture).ToString("D", CultureInfo.InvariantCulture);
					}
					else if (propName == FSCR_Const.PROPNAME_DESCRIPTOR_FILEINDEX_DATA)
					{
						// UInt64 keeps a full 64-bit index non-negative: "FFFFFFFFFFFFFFFF" gives
						// "18446744073709551615".
						propTextualValue = UInt64.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture).ToString("D", CultureInfo.InvariantCulture);
					}
					else if (propName == FSCR_Const.PROPNAME_DESCRIPTOR_FILEATTRIBUTES_DATA)
					{
						// For example "20" parses to 32, the Archive flag, which the converter
						// then renders as text.
						fileAttr = int.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
						propTextualValue = conv.ConvertToString((FileAttributes)fileAttr);
					}

					res.Add(
						new ConfRepObjectPropertyValue(
							new ConfRepObjectProperty(propName, string.Empty),
							propTextualValue)
							);
				}
				catch (Exception e)
				{
					// A failed parse or conversion drops only this property; the raw value is
					// traced and the loop goes on.
					Tracer.TraceFormatInfo(TraceLevel.Level100, FSCR_Const.TRC_EXC_P3, propValue, e);
				}
			}

			// Without security data, only the converted plain properties are returned.
			FileSystemSecurity fss = FSObject.GetSecurity(obj);
			if (fss == null)
			{
				return res;
			}

			// The name comes from the account table or the resolver; failing both, the SID string
			// such as "S-1-5-21-…" is stored instead.
			SecurityIdentifier ownerSid = (SecurityIdentifier)fss.GetOwner(typeof(SecurityIdentifier));
			if (ownerSid != null)
			{
				propValue = null;
				if (!FindAccountName(ownerSid, accounts, out propValue))
				{
					propValue = ownerSid.ToString();
				}
				res.Add(
					new ConfRepObjectPropertyValue(
						new ConfRepObjectProperty(FSCR_Const.PROPNAME_DESCRIPTOR_OWNERNAME_DATA, string.Empty),
						propValue));
			}

			SecurityIdentifier groupSid = (SecurityIdentifier)fss.GetGroup(typeof(SecurityIdentifier));
			if (groupSid != null)
			{
				propValue = null;
				if (!FindAccountName(groupSid, accounts, out propValue))
				{
					propValue = groupSid.ToString();
				}
				res.Add(
					new ConfRepObjectPropertyValue(
						new ConfRepObjectProperty(FSCR_Const.PROPNAME_DESCRIPTOR_GROUPNAME_DATA, string.Empty),
						propValue));
			}

			return res;
		}

		/// <summary>
		/// Builds only the object identity: name and directory are split from ObjectPath, and the
		/// id is always the empty Guid string "00000000-0000-0000-0000-000000000000".
		/// </summary>
		internal static IConfRepObject ConvertFSObjToObject(FSObject obj, DateTime sessionDate, string serverName)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			if (serverName == null)
			{
				throw new ArgumentNullException("serverName");
			}
			ConfRepSession session = new ConfRepSession(sessionDate);
			string objtype = obj.ObjectType;
			string objname = FileInfoU.GetFileName(obj.ObjectPath);
			string objid;
			Guid guid = Guid.Empty;
			objid = guid.ToString();
			string objDir = FileInfoU.GetDirectoryName(obj.ObjectPath);
			ConfRepComputerObject res = new ConfRepComputerObject(session, objtype, objname, objid, objDir, null, serverName);
			return res;
		}

		/// <summary>
		/// The account table is consulted only for SIDs that carry an account domain; built-in and
		/// well-known SIDs go straight to the resolver, whose result is returned.
		/// </summary>
		private bool FindAccountName(SecurityIdentifier sid, AccountTable accounts, out string name)
		{
			name = null;
			if (sid.AccountDomainSid != null)
			{
				AccountData ad = accounts.GetBySid(sid, sid.AccountDomainSid);
				if (ad != null)
				{
					name = ad.DownLevelLogonName;
					return true;
				}
			}
			return m_sid_resolver.ResolveSid(sid, out name);
		}

		/// <summary>
		/// Collects the SID of every audit rule, explicit and inherited, and passes that set to the
		/// processor along with the descriptor.
		/// </summary>
		internal IEnumerable<IConfRepSecurityEntry> ComputeEffectiveAudit(FSObject obj,
			AccountTable accounts, BaseNode node)
		{
			FileSystemSecurity fss = FSObject.GetSecurity(obj);
			HashSet20<SecurityIdentifier> managedToken = new HashSet20<SecurityIdentifier>();
			foreach (FileSystemAuditRule entry in fss.GetAuditRules(true, true, typeof(SecurityIdentifier)))
			{
				SecurityIdentifier sid = (SecurityIdentifier) entry.IdentityReference;
				managedToken.Put(sid);
			}
			return processor.ExpandSacl2(fss, accounts, node, managedToken);
		}

		/// <summary>
		/// Domain SIDs are skipped; any other SID counts unless it is Everyone or Authenticated
		/// Users. For example a built-in group SID with no account domain returns true, which makes
		/// callers record the server's domain as the reference for the ACL.
		/// </summary>
		static bool ContainsNonStandardSid(IEnumerable<SecurityIdentifier> sids)
		{
			foreach (SecurityIdentifier sid in sids)
			{
				if (sid.AccountDomainSid != null)
				{
					continue;
				}
				if (!sid.IsWellKnown(WellKnownSidType.WorldSid) && !sid.IsWellKnown(WellKnownSidType.AuthenticatedUserSid))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Lazy sequence: owner and group first when access is true, then the SID of every access
		/// rule, explicit and inherited.
		/// </summary>
		private static IEnumerable<SecurityIdentifier> GetAclSidSet(FileSystemSecurity fss, bool access)
		{
			if (access)
			{
				yield return (SecurityIdentifier) fss.GetOwner(typeof(SecurityIdentifier));
				yield return (SecurityIdentifier) fss.GetGroup(typeof(SecurityIdentifier));
			}
			foreach (AuthorizationRule entry in fss.GetAccessRules(true, true, typeof(SecurityIdentifier)))
			{
				yield return (SecurityIdentifier) entry.IdentityReference;
			}
		}

		/// <summary>
		/// Same sequence for a parsed descriptor: owner and group when requested, then each ACE of
		/// the discretionary ACL.
		/// </summary>
		private static IEnumerable<SecurityIdentifier> GetAclSidSet(CommonSecurityDescriptor fss, bool access)
		{
			if (access)
			{
				yield return fss.Owner;
				yield return fss.Group;
			}
			foreach (KnownAce entry in fss.DiscretionaryAcl)
			{
				yield return entry.SecurityIdentifier;
			}
		}

		/// <summary>
		/// Same property conversion as ConvertFSObjToObjectPropertyValue, wrapped with the object
		/// identity; the result carries no ACL values.
		/// </summary>
		internal ConfRepObjectValue2 ConvertFSObjToObjectValue(FSObject obj, DateTime sessionDate, AccountTable accounts, string serverName)
		{
			string propName;
			string propValue;
			string propTextualValue;

			#region asserts
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			if (serverName == null)
			{
				throw new ArgumentNullException("serverName");
			}
			if (accounts == null)
			{
				throw new ArgumentNullException("accounts");
			}
			#endregion
			ConfRepSession session = new ConfRepSession(sessionDate);
			string objtype = obj.ObjectType;
			string objname = FileInfoU.GetFileName(obj.ObjectPath);
			string objid;
			Guid guid = Guid.Empty;
			objid = guid.ToString();
			string objDir = FileInfoU.GetDirectoryName(obj.ObjectPath);
			ConfRepComputerObject2 cro = new ConfRepComputerObject2(session, objtype, objname, objid, objDir, null, serverName);
			List<IConfRepObjectPropertyValue> res = new List<IConfRepObjectPropertyValue>();
			foreach (string prop in obj.Properties)
			{
				propName = prop;
				propValue = obj.GetPropValue(propName);
				propTextualValue = propValue;
				try
				{
					if (PropertyProcessor.IsPermissionProperty(propName))
					{
						continue;
					}

					int fileAttr;
					if (propName == FSCR_Const.PROPNAME_DESCRIPTOR_CREATE_DATA ||
						propName == FSCR_Const.PROPNAME_DESCRIPTOR_LASTACCESS_DATA ||
						propName == FSCR_Const.PROPNAME_DESCRIPTOR_LASTMODIFY_DATA)
					{
						propTextualValue = Int64.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture).ToString("D", CultureInfo.InvariantCulture);
					}
					else if (propName == FSCR_Const.PROPNAME_DESCRIPTOR_FILEINDEX_DATA)
					{
						propTextualValue = UInt64.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture).ToString("D", CultureInfo.InvariantCulture);
					}
					else if (propName == FSCR_Const.PROPNAME_DESCRIPTOR_FILEATTRIBUTES_DATA)
					{
						fileAttr = int.Parse(propValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
						propTextualValue = conv.ConvertToString((FileAttributes)fileAttr);
					}

					res.Add(
						new ConfRepObjectPropertyValue(
							new ConfRepObjectProperty(propName, string.Empty),
							propTextualValue
							));
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo(TraceLevel.Level100, FSCR_Const.TRC_EXC_P3, propValue, e);
				}
			}

			FileSystemSecurity fss = FSObject.GetSecurity(obj);
			if (fss == null)
			{
				return new ConfRepObjectValue2(cro, res, null, null, null);
			}

			SecurityIdentifier ownerSid = (SecurityIdentifier) fss.GetOwner(typeof(SecurityIdentifier));
			if (ownerSid != null)
			{
				propValue = null;
				if (!FindAccountName(ownerSid, accounts, out propValue))
				{
					propValue = ownerSid.ToString();
				}
				res.Add(
					new ConfRepObjectPropertyValue(
						new ConfRepObjectProperty(FSCR_Const.PROPNAME_DESCRIPTOR_OWNERNAME_DATA, string.Empty),
						propValue
						));
			}

			SecurityIdentifier groupSid = (SecurityIdentifier) fss.GetGroup(typeof(SecurityIdentifier));
			if (groupSid != null)
			{
				propValue = null;
				if (!FindAccountName(groupSid, accounts, out propValue))
				{
					propValue = groupSid.ToString();
				}
				res.Add(
					new ConfRepObjectPropertyValue(
						new ConfRepObjectProperty(FSCR_Const.PROPNAME_DESCRIPTOR_GROUPNAME_DATA, string.Empty),
						propValue
						));
			}

			return new ConfRepObjectValue2(cro, res, null, null, null);
		}

		/// <summary>
		/// Adds ACL data to the basic value. Each enabled branch (DACL, SACL, DACL with share
		/// level) registers unknown SIDs, swaps in surrogates where needed, serializes the
		/// descriptor and has the processor expand the effective entries.
		/// </summary>
		internal ConfRepObjectValue2 ConvertFSObjToObjectValue(FSObject obj, FileSystemSecurity dacl_with_share_level,
			ImportInfo info, IUnknownAccountListener callback)
		{
			#region asserts
			if (info.Node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (info.Accounts == null)
			{
				throw new ArgumentNullException("accounts");
			}
			#endregion
			ConfRepObjectValue2 val = ConvertFSObjToObjectValue(obj, info.SessionDate, info.Accounts, info.Node.ServerData.ServerName);
			FileSystemSecurity fss = FSObject.GetSecurity(obj);
			string ref_sid = null;
			string ref_sidw = null;
			// The reference domain is the server name, or the account domain SID string when the
			// server has one.
			string domainName = info.Node.ServerData.ServerName;
			// Any object type other than File is passed to the processor as a domain object
			// change.
			bool isDomainObjectChange = obj.ObjectType != TechnicalResources.File;
			if (info.Node.ServerData.AccountDomainSid != null)
			{
				domainName = info.Node.ServerData.AccountDomainSidString;
			}
			if (fss == null)
			{
				return val;
			}

			// With ownership excluded, only the access section is serialized, so owner and group
			// never reach the stored SDDL.
			AccessControlSections sections = AccessControlSections.Access;
			if (_include_ownership)
			{
				sections |= AccessControlSections.Owner | AccessControlSections.Group;
			}
			// Both SDDL strings are taken from the object's own descriptor before any surrogate is
			// set, so they reflect the real data.
			string dacl_with_share_level_sddl = fss.GetSecurityDescriptorSddlForm(sections);
			string item_sddl = fss.GetSecurityDescriptorSddlForm(AccessControlSections.Audit);
			// Captured before SetOwner and SetGroup below; an empty value means the object really
			// has no owner or group.
			string own_sddl = fss.GetSecurityDescriptorSddlForm(AccessControlSections.Owner | AccessControlSections.Group);
			if (info.ProcessDacl)
			{
				if (_include_ownership && string.IsNullOrEmpty(own_sddl))
				{
					// When ownership is required but missing, the whole object fails with its path
					// in the message rather than storing an incomplete descriptor.
					throw new ArgumentException(Res.I8n.AclLossDetected + obj.ObjectPath);
				}

				IEnumerable<SecurityIdentifier> sids;
				sids = GetAclSidSet(fss, _include_ownership);
				ref_sid = null;
				if (ContainsNonStandardSid(sids))
				{
					ref_sid = domainName;
				}
				// Must run before the surrogates are applied, because it may redraw _initsid when
				// the object uses that exact SID.
				DispatchUnknownIdentities(info.Accounts, info.Node.ServerData.AccountDomainSid, sids, callback);

				if (!_include_ownership)
				{
					//We need a non-empty SD for AclProcessor to be able to pay
					//attention to object type. If we, for example, filter out
					//a cross-domain import, there is no other way to ignore enties
					//for wrong inheritance depth.
					fss.SetOwner(_initsid);
					fss.SetGroup(_initsid);
				}
				// Serialized after the surrogates are set, so the processor always receives an
				// owner and group.
				byte[] sd = fss.GetSecurityDescriptorBinaryForm();
				BaseAclInfo aclInfo = new BaseAclInfo(ConfRepACLType.Share, ref_sid, sd, sections);
				IEnumerable<IConfRepSecurityEntry> daclEffective = processor.ExpandDacl2(
					aclInfo,
					info.Accounts, info.Node,
					isDomainObjectChange, info.ServerNodes, obj.ObjectPath);
				if (!string.IsNullOrEmpty(dacl_with_share_level_sddl))
				{
					// The inherited flag is true when the descriptor has no explicit access rules.
					ConfRepSecurityValue2 dacl = new ConfRepSecurityValue2(aclInfo, !AclProcessor.ContainsExplicitAccessRules(fss), daclEffective);
					val.DACLValue = dacl;
				}
			}

			// Runs only when the audit SDDL is non-empty, meaning the descriptor has SACL content
			// to expand.
			if (info.ProcessSacl && item_sddl != string.Empty)
			{
				HashSet20<SecurityIdentifier> managedToken = new HashSet20<SecurityIdentifier>();
				foreach (FileSystemAuditRule entry in fss.GetAuditRules(true, true, typeof(SecurityIdentifier)))
				{
					SecurityIdentifier sid = (SecurityIdentifier) entry.IdentityReference;
					managedToken.Put(sid);
				}

				IEnumerable<SecurityIdentifier> sids;
				// Ownership is not part of the audit data, so only rule SIDs are gathered here.
				sids = GetAclSidSet(fss, false);
				ref_sidw = null;
				if (ContainsNonStandardSid(sids))
				{
					ref_sidw = domainName;
				}
				DispatchUnknownIdentities(info.Accounts, info.Node.ServerData.AccountDomainSid, sids, callback);

				IEnumerable<IConfRepSecurityEntry> saclentries = processor.ExpandSacl2(fss, info.Accounts, info.Node, managedToken);
				// Serialized after the sections above, so it can include surrogate owner and group
				// if the DACL branch set them.
				byte[] sd = fss.GetSecurityDescriptorBinaryForm();
				ConfRepSecurityValue2 sacl = new ConfRepSecurityValue2(
					new BaseAclInfo(ConfRepACLType.Audit, ref_sidw, sd, AccessControlSections.Audit),
					!AclProcessor.ContainsExplicitAuditRules(fss),
					saclentries);
				val.SACLValue = sacl;
			}


			#region process Dacl With Share Level
			if (info.ProcessDaclWithShareLevel)
			{
				if (_include_ownership && string.IsNullOrEmpty(own_sddl))
				{
					throw new ArgumentException(Res.I8n.AclLossDetected + obj.ObjectPath);
				}

				// Combines SIDs from the object descriptor and from the supplied share descriptor,
				// so accounts appearing in either are registered.
				List<SecurityIdentifier> sids = new List<SecurityIdentifier>();
				sids.AddRange(GetAclSidSet(fss, _include_ownership));
				sids.AddRange(GetAclSidSet(dacl_with_share_level, false));

				ref_sid = null;
				if (ContainsNonStandardSid(sids))
				{
					ref_sid = domainName;
				}
				DispatchUnknownIdentities(info.Accounts, info.Node.ServerData.AccountDomainSid, sids, callback);

				if (!_include_ownership)
				{
					//We need a non-empty SD for AclProcessor to be able to pay
					//attention to object type. If we, for example, filter out
					//a cross-domain import, there is no other way to ignore enties
					//for wrong inheritance depth.
					fss.SetOwner(_initsid);
					fss.SetGroup(_initsid);
				}

				// The share descriptor always gets surrogate owner and group, whatever the
				// ownership flag says.
				dacl_with_share_level.SetOwner(_initsid);
				dacl_with_share_level.SetGroup(_initsid);
				byte[] sd = fss.GetSecurityDescriptorBinaryForm();
				byte[] ds = dacl_with_share_level.GetSecurityDescriptorBinaryForm();

				// Both binary descriptors travel together, object first and share second.
				BaseAclInfo2 aclInfo = new BaseAclInfo2(
					ConfRepACLType.ShareWithStateless,
					ref_sid, new byte[][] { sd, ds }, sections
					);

				IEnumerable<IConfRepSecurityEntry> daclEffective = processor.ExpandDacl3(
					aclInfo,
					info.Accounts, info.Node,
					isDomainObjectChange);
				// Attached only if the object's own access SDDL was non-empty, the same rule the
				// plain DACL branch applies.
				if (!string.IsNullOrEmpty(dacl_with_share_level_sddl))
				{
					ConfRepSecurityValue2 dacl = new ConfRepSecurityValue2(aclInfo, !AclProcessor.ContainsExplicitAccessRules(fss), daclEffective);
					val.DaclWithShareLevelValue = dacl;
				}
			}
			#endregion

			return val;
		}

		/// <summary>
		/// Returns a list of the same length and order as the input. Each descriptor's SIDs are
		/// registered, then owner and group are replaced by the surrogate if ownership is excluded
		/// or the field is null. Unchanged descriptors are passed through as the same array;
		/// changed ones are reserialized.
		/// </summary>
		internal IList<byte[]> PreExpand(IList<byte[]> dacls, bool share, ImportInfo info)
		{
			if (info.Accounts == null)
			{
				throw new ArgumentNullException("accounts");
			}

			int dacl_count = dacls.Count;
			IList<byte[]> new_dacls = new byte[dacl_count][];
			for (int i = 0; i < dacl_count; i++)
			{
				byte[] sd = dacls[i];

				// The share flag is passed as isContainer, so share descriptors are parsed as
				// container descriptors.
				CommonSecurityDescriptor dacl = new CommonSecurityDescriptor(
					share,        // isContainer
					false,        // isDS
					sd, 0);

				List<SecurityIdentifier> sids = new List<SecurityIdentifier>();
				sids.AddRange(GetAclSidSet(dacl, _include_ownership));
				// No callback here, so new accounts are only added to the table.
				DispatchUnknownIdentities(info.Accounts, info.Node.ServerData.AccountDomainSid, sids, null);

				bool isModified = false;


				// For example, with ownership included, a present owner and a null group, only the
				// group is set and the descriptor is rebuilt.
				if (!_include_ownership || dacl.Owner == null)
				{
					dacl.Owner = _initsid;
					isModified = true;
				}
				if (!_include_ownership || dacl.Group == null)
				{
					dacl.Group = _initsid;
					isModified = true;
				}

				if (isModified)
				{
					new_dacls[i] = new byte[dacl.BinaryLength];
					dacl.GetBinaryForm(new_dacls[i], 0);
				}
				else
				{
					new_dacls[i] = dacls[i];
				}
			}
			return new_dacls;
		}

		/// <summary>
		/// Wraps the given descriptors with no reference domain and lets the processor expand them;
		/// the sections follow the ownership flag exactly as in the single-object path.
		/// </summary>
		internal IEnumerable<IConfRepSecurityEntry2> ExpandDacl(IList<byte[]> dacls, bool isDomainObjectChange, ImportInfo info)
		{
			if (info.Accounts == null)
			{
				throw new ArgumentNullException("accounts");
			}

			AccessControlSections sections = AccessControlSections.Access;
			if (_include_ownership)
			{
				sections |= AccessControlSections.Owner | AccessControlSections.Group;
			}

			BaseAclInfo2 aclInfo = new BaseAclInfo2(
				ConfRepACLType.Share,
				null, dacls, sections
				);

			IEnumerable<IConfRepSecurityEntry2> daclEffective = processor.ExpandDacl4(
				aclInfo,
				info.Accounts, info.Node, isDomainObjectChange);
			return daclEffective;
		}

		/// <summary>
		/// Adds each SID not yet in the account table. The name falls back to the SID string, and
		/// the type is Group for group or well-known group results, User for any other resolved
		/// type, and the default principal type otherwise.
		/// </summary>
		private void DispatchUnknownIdentities(AccountTable table, SecurityIdentifier refdomain, IEnumerable<SecurityIdentifier> misc, IUnknownAccountListener callback)
		{
			foreach (SecurityIdentifier sid in misc)
			{
				AccountData lkg;
				SidNameUse sid_type;
				string lk_name;
				// Domain SIDs are keyed by their own domain, so the table is checked before the
				// resolver is called.
				if (sid.AccountDomainSid != null)
				{
					lkg = new AccountData(sid, sid.AccountDomainSid);
					if (table.Contains(lkg))
						continue;
					lkg.DownLevelLogonName = sid.Value;
					if (m_sid_resolver.ResolveSid(sid, out lk_name, out sid_type))
					{
						lkg.DownLevelLogonName = lk_name;
						if (sid_type == SidNameUse.SidTypeGroup || sid_type == SidNameUse.SidTypeWellKnownGroup)
							lkg.Type = AccountType.Group;
						else
							lkg.Type = AccountType.User;
					}
					else
					{
						lkg.Type = AccountData.GetDefaultPrincipalType(sid);
					}
				}
				else
				{
					// For other SIDs the key's domain depends on the resolution: well-known groups
					// are keyed under the Null SID and the rest under refdomain, so the table
					// check has to wait until after resolving.
					if (m_sid_resolver.ResolveSid(sid, out lk_name, out sid_type))
					{
						if (sid_type == SidNameUse.SidTypeWellKnownGroup)
						{
							lkg = new AccountData(sid, new SecurityIdentifier(WellKnownSidType.NullSid, null));
						}
						else
						{
							lkg = new AccountData(sid, refdomain);
						}
						lkg.DownLevelLogonName = lk_name;
						if (sid_type == SidNameUse.SidTypeGroup || sid_type == SidNameUse.SidTypeWellKnownGroup)
							lkg.Type = AccountType.Group;
						else
							lkg.Type = AccountType.User;
					}
					else
					{
						lkg = new AccountData(sid, refdomain);
						lkg.DownLevelLogonName = sid.Value;
						lkg.Type = AccountData.GetDefaultPrincipalType(sid);
					}
					if (table.Contains(lkg))
						continue;
				}
				// The listener sees each new account before it is stored.
				if (callback != null)
				{
					callback.OnUnknownAccount(lkg);
				}
				table.Put(lkg);
				//Recreate surrogate SIDs because they are about
				//to be already involved.
				if (_initsid == sid)
				{
					_initsid = m_SidProvider.NextSurrogate();
				}
				if (_initsid2 == sid)
				{
					_initsid2 = m_SidProvider.NextSurrogate();
					processor.ResetInitialSid(_initsid2);
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Standard dispose pattern; only the processor is released, and only when disposing is
		/// true.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.processor != null)
				{
					this.processor.Dispose();
				}
			}
		}
		#endregion

	}
}
