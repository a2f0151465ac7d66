/*
 * Computes the effective file-system permissions and audit settings that each account in an
 * account table has under given security descriptors. DACL expansion gets an Authz client context
 * per account from a ContextKeeper2, then runs AuthzAccessCheck with MaximumAllowed and reads the
 * granted mask from a reply buffer that every check shares. When S4U SIDs are supplied, a second
 * filtered-context check can drop accounts. An S4U debug mode compares results against S4U-based
 * contexts and only traces the differences. SACL expansion needs no Authz calls: it ORs the rights
 * of the audit rules whose SID is the account or one of its groups. The reply buffers are
 * allocated in the constructor and freed in Dispose(bool), and one instance's checks overwrite the
 * same request and reply.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using sessioninterfaces.SRSConfigurationReporting;
using FSCRLib.ServerAnalysis;
using System.Security.AccessControl;
using System.Security.Principal;
using FSCRLib.Streams.Util;
using FSCRLib.UFunctions;
using FSCRLib.StaticReports.Interoperability;

using AuthzAccessCheckFlags = FSCRLib.StaticReports.AuthzWrapper.AuthzAccessCheckFlags;
using FSCRLib.StaticReports.AuthzWrapper;

namespace FSCRLib.StaticReports
{
	/// <summary>
	/// Callers must hold unmanaged-code permission, which covers the AuthzAccessCheck P/Invoke and
	/// the raw HGlobal buffers.
	/// </summary>
	[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
	internal class AclProcessor : IDisposable
	{
		/// <summary>
		/// Only ExpandDacl2 reads this, and only for tracing: the emitted mask is never changed by
		/// the S4U comparison.
		/// </summary>
		private bool enableS4uDebugMode;

		public bool StoreNullMask
		{
			get
			{
				return storeNullMask;
			}
			set
			{
				storeNullMask = value;
			}
		}

		/// <summary>
		/// When false, an account whose granted mask is zero after clearing bit 0x00100000 is
		/// skipped, or reported as ZeroMask in ExpandDacl4.
		/// </summary>
		private bool storeNullMask;

		/// <summary>
		/// True only when the constructor received at least one S4U SID; it turns on the
		/// filtered-context check in ExpandDacl2, ExpandDacl3 and ExpandDacl4.
		/// </summary>
		private bool useFilteredContext;

		/// <summary>
		/// Filled lazily by GetLocalNode, so node information is collected at most once per
		/// instance.
		/// </summary>
		private BaseNode localNode;

		private NodeComparer3 nodeComparer = new NodeComparer3();

		/// <summary>
		/// The request always asks for MaximumAllowed, so each check returns the full set of
		/// granted rights rather than a yes or no for one right.
		/// </summary>
		private AuthzAccessRequest accessRequest;

		/// <summary>
		/// Holds a single result (ResultListLength 1) in three 4-byte unmanaged buffers, so
		/// GrantedAccessMask must be read before the next check overwrites it.
		/// </summary>
		private AuthzAccessReply accessReply;

		/// <summary>
		/// Built in Manual mode with the S4U SIDs; supplies both the normal contexts and the
		/// filtered ones.
		/// </summary>
		private ContextKeeper2 contextKeeper;

		/// <summary>
		/// Only consulted in S4U debug mode, as the comparison side.
		/// </summary>
		private ContextKeeper2 s4uContextKeeper;

		internal AclProcessor(SecurityIdentifier mainSid, ICollection<SecurityIdentifier> s4uSids)
		{
			// s4uSids must not be null, since its Count is read here.
			useFilteredContext = s4uSids.Count > 0;
			contextKeeper = new ContextKeeper2(ContextKeeper2.InitMode.Manual, s4uSids);
			contextKeeper.InitialSid = mainSid;
			s4uContextKeeper = new ContextKeeper2(ContextKeeper2.InitMode.S4u);
			s4uContextKeeper.InitialSid = mainSid;
			accessRequest.DesiredAccess = AccessMask.MaximumAllowed;
			accessReply.ResultListLength = 1;
			// Each buffer holds one 32-bit value, matching the single result requested.
			accessReply.GrantedAccessMask = Marshal.AllocHGlobal(4);
			accessReply.SaclEvaluationResults = Marshal.AllocHGlobal(4);
			accessReply.Error = Marshal.AllocHGlobal(4);
		}

		internal bool EnableS4uDebugMode
		{
			get
			{
				return enableS4uDebugMode;
			}
			set
			{
				enableS4uDebugMode = value;
			}
		}

		internal void ResetInitialSid(SecurityIdentifier newInitialSid)
		{
			// Both keepers get the same SID, so the S4U comparison starts from the same identity
			// as the main check.
			contextKeeper.InitialSid = newInitialSid;
			s4uContextKeeper.InitialSid = newInitialSid;
		}

		public static bool ContainsExplicitAccessRules(CommonObjectSecurity security)
		{
			// The arguments select explicit rules only, so a descriptor whose every ACE was
			// inherited yields false.
			return security.GetAccessRules(true, false, typeof(SecurityIdentifier)).Count > 0;
		}

		public static bool ContainsExplicitAuditRules(CommonObjectSecurity security)
		{
			return security.GetAuditRules(true, false, typeof(SecurityIdentifier)).Count > 0;
		}

		/// <summary>
		/// Returns a new security object of the input's kind holding one Allow rule per account,
		/// with the rights Authz grants that account. Types other than FileSecurity and
		/// DirectorySecurity raise ArgumentException.
		/// </summary>
		public FileSystemSecurity ExpandDacl(FileSystemSecurity inputFss, IEnumerable<AccountData> nulTable, BaseNode node)
		{
			FileSystemSecurity fss = null;
			if (inputFss is FileSecurity)
				fss = new FileSecurity();
			else if (inputFss is DirectorySecurity)
				fss = new DirectorySecurity();
			else
				throw new ArgumentException(Funcs.Formatter(v.mv(912336059), new object[] { inputFss.GetType().ToString() }));
			// GetContext takes an AccountTable, so the plain enumerable is copied into a fresh
			// one.
			var table = new AccountTable();
			table.Replace(nulTable);

			byte[] bin = inputFss.GetSecurityDescriptorBinaryForm();
			nint hg0 = Marshal.AllocHGlobal(bin.Length);
			Marshal.Copy(bin, 0, hg0, bin.Length);
			// One scratch buffer is reused for every account's binary SID, which is passed as
			// PrincipalSelfSid.
			nint hg1 = Marshal.AllocHGlobal(32767);

			foreach (var data in table.Keys) {
				// SIDs with no account-domain part, such as well-known SIDs, are kept only when
				// their DomainSid is the server's account domain; the same filter appears in
				// ExpandSacl and ExpandSacl2.
				if (data.Sid.AccountDomainSid==null && data.DomainSid!=node.ServerData.AccountDomainSid)
					continue;
				byte[] s0 = new byte[data.Sid.BinaryLength];
				data.Sid.GetBinaryForm(s0, 0);
				Marshal.Copy(s0, 0, hg1, s0.Length);
				nint context = contextKeeper.GetContext(node,table,data).ContextWithGroups;
				// An account without a usable context is silently left out of the result.
				if (context==IntPtr.Zero)
					continue;
				accessRequest.PrincipalSelfSid = hg1;
				nint sacl = IntPtr.Zero;
				FileSystemRights fsa;
				// On failure the Win32 error is wrapped in a Win32Exception only so its message
				// can be traced; the account is then skipped.
				if (!AuthzWrapper.NativeMethods.AuthzAccessCheck(AuthzAccessCheckFlags.Default, context, ref accessRequest, IntPtr.Zero, hg0, IntPtr.Zero, 0, out accessReply, sacl)) {
					int dmg = Marshal.GetLastWin32Error();
					try {
						throw new Win32Exception(dmg);
					} catch (Exception ex) {
						Tracer.TraceFormatInfo(v.mv(912336382), new object[2] {data.DownLevelLogonName,ex});
						continue;
					}
				}
				fsa = (FileSystemRights)Marshal.ReadInt32(accessReply.GrantedAccessMask);
				fss.AddAccessRule(new FileSystemAccessRule(data.Sid, fsa, AccessControlType.Allow));
			}
			Marshal.FreeHGlobal(hg0);
			Marshal.FreeHGlobal(hg1);
			return fss;
		}

		/// <summary>
		/// Lazily yields one entry per account. Nothing runs until enumeration starts, and the
		/// unmanaged descriptor copy is freed in the finally block when enumeration ends or the
		/// enumerator is disposed. The owner argument is passed as the isContainer flag of
		/// CommonSecurityDescriptor.
		/// </summary>
		public IEnumerable<IConfRepSecurityEntry> ExpandDacl2(BaseAclInfo dacl, AccountTable nulTable, BaseNode node, bool owner, HashSet20<BaseNode> dtrs, string devicePath)
		{
			CommonSecurityDescriptor descriptor = new CommonSecurityDescriptor(owner, false, dacl.GetBinarySd(), 0);
			HashSet20<SecurityIdentifier> explicitSids = new HashSet20<SecurityIdentifier>();
			// Every ACE SID in the DACL is collected; an account whose SID is among them is
			// reported as explicit, and every other account as inherited.
			AceEnumerator aces = descriptor.DiscretionaryAcl.GetEnumerator();
			while (aces.MoveNext()) {
				QualifiedAce ace = (QualifiedAce) aces.Current;
				explicitSids.Put(ace.SecurityIdentifier);
			}
			AccountTable table = nulTable;
			nint securityDescriptor = dacl.CopyBinarySd();
			try {
				foreach (AccountData data in table.Keys) {
					int mask;
					// The context is disposed when this block ends; only the computed mask
					// outlives it.
					using (IContextInfo ctx = contextKeeper.GetContext(node, table, data)) {
						if (ctx == null || ctx.ContextWithGroups == IntPtr.Zero) {
							Tracer.TraceFormatInfo(v.mv(912336338), new object[1]{
										data.DownLevelLogonName});
							continue;
						}
						accessRequest.PrincipalSelfSid = ctx.PrincipalSelfSid;
						try {
							mask = GetGrantedAccess(ctx.ContextWithGroups, ctx.PrincipalSelfSid, securityDescriptor);
						} catch (Exception ex) {
							Tracer.TraceFormatInfo(v.mv(912336382), new object[2]{
									data.DownLevelLogonName,ex});
							continue;
						}
					}
					// Starts equal to mask, so the account is kept when the filtered context is
					// missing or its check fails.
					int filteredMask = mask;
					// The S4U comparison runs only for user accounts on the local node (see
					// IsS4uComparable), and s4uMask starts equal to mask, so a missing S4U context
					// never produces a difference trace.
					if (enableS4uDebugMode && IsS4uComparable(data, node, dtrs)) {
						IContextInfo s4uCtx = s4uContextKeeper.GetContext(node, table, data);
						int s4uMask = mask;
						if (s4uCtx == null || s4uCtx.ContextWithGroups == IntPtr.Zero) {
							Tracer.TraceFormatInfo(v.mv(912336319), new object[1] {
								data.DownLevelLogonName
							});
						} else {
							try {
								s4uMask = GetGrantedAccess(s4uCtx.ContextWithGroups, s4uCtx.PrincipalSelfSid, securityDescriptor);
							} catch (Exception ex) {
								Tracer.TraceFormatInfo(v.mv(912335943), new object[2] {
									data.DownLevelLogonName,ex
								});
							}
						}
						if (mask != s4uMask) {
							Tracer.TraceFormatInfo(v.mv(912335900), new object[4] {
								data.DownLevelLogonName + v.mv(912336083) + data.Sid?.ToString(),
								devicePath,
								(AccessMask)(uint)mask,
								(AccessMask)(uint)s4uMask
							});
						}
					}
					// Clears bit 0x00100000 (Synchronize). Example: 0x001200A9 becomes 0x000200A9,
					// while a mask of only 0x00100000 becomes 0 and is then dropped unless
					// StoreNullMask is set.
					mask = mask & -1048577;
					if (!storeNullMask && mask == 0)
						continue;
					if (useFilteredContext) {
						using (IContextInfo filteredCtx = contextKeeper.GetFilteredContext(node, table, data)) {
							if (filteredCtx == null || filteredCtx.ContextWithGroups == IntPtr.Zero) {
								Tracer.TraceFormatInfo(v.mv(912336090), new object[1] {
									data.DownLevelLogonName
								});
							} else {
								accessRequest.PrincipalSelfSid = filteredCtx.PrincipalSelfSid;
								try {
									filteredMask = GetGrantedAccess(filteredCtx.ContextWithGroups, filteredCtx.PrincipalSelfSid, securityDescriptor);
								} catch (Exception ex) {
									Tracer.TraceFormatInfo(v.mv(912336105), new object[2] {
										data.DownLevelLogonName,ex
									});
								}
							}
						}
					}
					filteredMask = filteredMask & -1048577;
					// && binds tighter than ||, so the account is skipped when its normal mask is
					// nonzero but the filtered mask is zero, or when its domain is rejected.
					// Example: mask 0x000200A9 with filtered mask 0 is skipped.
					if (mask != 0 && filteredMask == 0 || !IsDomainAccepted(data, node))
						continue;
					bool isInherited = !explicitSids.Contains(data.Sid);
					yield return new ConfRepSecurityEntry(data.Sid.Value, Guid.Empty, mask, ConfRepSecurityEntryType.SID, isInherited);
				}
			}
			finally {
				Marshal.FreeHGlobal(securityDescriptor);
			}
		}

		/// <summary>
		/// Works like ExpandDacl2 but over several descriptors: an account gets only the rights
		/// that every descriptor grants it. S4U debug comparison is not done here.
		/// </summary>
		public IEnumerable<IConfRepSecurityEntry> ExpandDacl3(BaseAclInfo2 dacl, AccountTable nulTable, BaseNode node, bool owner)
		{
			HashSet20<SecurityIdentifier> explicitSids = new HashSet20<SecurityIdentifier>();
			foreach (byte[] binarySd in dacl.GetBinarySd()) {
				AceEnumerator aces = new CommonSecurityDescriptor(owner, false, binarySd, 0).DiscretionaryAcl.GetEnumerator();
				while (aces.MoveNext()) {
					QualifiedAce ace = (QualifiedAce) aces.Current;
					explicitSids.Put(ace.SecurityIdentifier);
				}
			}
			AccountTable table = nulTable;
			IList<nint> securityDescriptors = dacl.CopyBinarySd();
			try {
				foreach (AccountData data in table.Keys) {
					IList<int> masks;
					using (IContextInfo ctx = contextKeeper.GetContext(node, table, data)) {
						if (ctx == null || ctx.ContextWithGroups == IntPtr.Zero) {
							Tracer.TraceFormatInfo(v.mv(912336338), new object[1]{data.DownLevelLogonName});
							continue;
						}
						accessRequest.PrincipalSelfSid = ctx.PrincipalSelfSid;
						try {
							masks = GetGrantedAccess(ctx.ContextWithGroups, ctx.PrincipalSelfSid, securityDescriptors);
						} catch (Exception ex) {
							Tracer.TraceFormatInfo(v.mv(912336382), new object[2] {
												data.DownLevelLogonName,ex
											});
							continue;
						}
					}
					// Example: masks 0x001F01FF and 0x001200A9 AND to 0x001200A9, and clearing bit
					// 0x00100000 gives 0x000200A9.
					int mask = CombineMasks(masks) & -1048577;
					if (!storeNullMask && mask==0)
						continue;
					if (useFilteredContext) {
						using (IContextInfo filteredCtx=contextKeeper.GetFilteredContext(node,table,data)) {
							if (filteredCtx==null || filteredCtx.ContextWithGroups==IntPtr.Zero) {
								Tracer.TraceFormatInfo(v.mv(912336090),new object[1] {
									data.DownLevelLogonName
								});
							} else {
								accessRequest.PrincipalSelfSid=filteredCtx.PrincipalSelfSid;
								try {
									// Stays true only if, for every descriptor, the account had
									// access normally but none under the filtered context. The
									// continue then drops the account after disposing the filtered
									// context. A single descriptor with zero normal access or
									// nonzero filtered access keeps the account.
									bool omitted = true;
									for (int index = 0; index < securityDescriptors.Count; index = index + 1) {
										int filteredMask = GetGrantedAccess(filteredCtx.ContextWithGroups, filteredCtx.PrincipalSelfSid, securityDescriptors[index]);
										if ((masks[index] & -1048577)==0 || (filteredMask & -1048577)!=0) {
											omitted = false;
											break;
										}
									}
									if (omitted)
										continue;
								} catch (Exception ex) {
									Tracer.TraceFormatInfo(v.mv(912336105),new object[2] {
										data.DownLevelLogonName,ex
									});
								}
							}
						}
					}
					if (!IsDomainAccepted(data, node))
						continue;
					bool isInherited = !explicitSids.Contains(data.Sid);
					yield return new ConfRepSecurityEntry(data.Sid.Value, Guid.Empty, mask, ConfRepSecurityEntryType.SID, isInherited);
				}
			}
			finally {
				foreach (nint securityDescriptor in securityDescriptors)
					Marshal.FreeHGlobal(securityDescriptor);
			}
		}

		/// <summary>
		/// Same evaluation as ExpandDacl3, but instead of dropping accounts silently it yields an
		/// entry that explains the outcome. A missing context or failed check gives Error, an empty
		/// mask gives ZeroMask and a rejected domain gives SelfDomainFilter, each in every slot.
		/// Otherwise each descriptor slot holds None or Omited.
		/// </summary>
		public IEnumerable<IConfRepSecurityEntry2> ExpandDacl4(BaseAclInfo2 dacl, AccountTable nulTable, BaseNode node, bool owner)
		{
			HashSet20<SecurityIdentifier> explicitSids = new HashSet20<SecurityIdentifier>();
			foreach (byte[] binarySd in dacl.GetBinarySd()) {
				AceEnumerator aces = new CommonSecurityDescriptor(owner, false, binarySd, 0).DiscretionaryAcl.GetEnumerator();
				while (aces.MoveNext()) {
					QualifiedAce ace = (QualifiedAce) aces.Current;
					explicitSids.Put(ace.SecurityIdentifier);
				}
			}
			AccountTable table = nulTable;
			IList<nint> securityDescriptors = dacl.CopyBinarySd();
			try {
				foreach (AccountData data in table.Keys) {
					// Stays null when the check throws, which sends the account to the Error entry
					// below.
					IList<int> masks = null;
					// Every slot starts as None; only the filtered check changes individual slots.
					EntryResult[] results = CreateResults(securityDescriptors.Count, EntryResult.None);
					using (IContextInfo ctx = contextKeeper.GetContext(node, table, data)) {
						if (ctx == null || ctx.ContextWithGroups == IntPtr.Zero) {
							Tracer.TraceFormatInfo(v.mv(912336338), new object[1]{
										data.DownLevelLogonName});
							yield return new ConfRepSecurityEntry2(data.Sid.Value, CreateResults(securityDescriptors.Count, EntryResult.Error));
							continue;
						}
						accessRequest.PrincipalSelfSid = ctx.PrincipalSelfSid;
						try {
							masks = GetGrantedAccess(ctx.ContextWithGroups, ctx.PrincipalSelfSid, securityDescriptors);
						} catch (Exception ex) {
							Tracer.TraceFormatInfo(v.mv(912336382), new object[2] {
								data.DownLevelLogonName,
								ex
							});
						}
						if (masks == null) {
							yield return new ConfRepSecurityEntry2(data.Sid.Value, CreateResults(securityDescriptors.Count, EntryResult.Error));
							continue;
						}
					}
					int mask = CombineMasks(masks) & -1048577;
					if (!storeNullMask && mask == 0) {
						yield return new ConfRepSecurityEntry2(data.Sid.Value, CreateResults(securityDescriptors.Count, EntryResult.ZeroMask));
						continue;
					}
					if (useFilteredContext) {
						using (IContextInfo filteredCtx=contextKeeper.GetFilteredContext(node,table,data)) {
							if (filteredCtx == null ||filteredCtx.ContextWithGroups == IntPtr.Zero) {
								Tracer.TraceFormatInfo(v.mv(912336090),new object[1] {
									data.DownLevelLogonName
								});
							} else {
								accessRequest.PrincipalSelfSid = filteredCtx.PrincipalSelfSid;
								try {
									for (int index = 0; index < securityDescriptors.Count; index = index+1) {
										int filteredMask = GetGrantedAccess(filteredCtx.ContextWithGroups,filteredCtx.PrincipalSelfSid,securityDescriptors[index]);
										// A slot is Omited when the account had access through
										// that descriptor but the filtered context has none.
										// Unlike ExpandDacl3, the entry is still yielded with a
										// nonzero mask.
										if ((masks[index]&-1048577)==0 || (filteredMask&-1048577)!=0) {
											results[index]=EntryResult.None;
										} else {
											results[index] = EntryResult.Omited;
										}
									}
								}
								catch (Exception ex) {
									Tracer.TraceFormatInfo(v.mv(912336105),new object[2] {
										data.DownLevelLogonName,ex
									});
								}
							}
						}
					}
					if (!IsDomainAccepted(data, node)) {
						yield return new ConfRepSecurityEntry2(data.Sid.Value, CreateResults(securityDescriptors.Count, EntryResult.SelfDomainFilter));
						continue;
					}
					bool isInherited = !explicitSids.Contains(data.Sid);
					IConfRepSecurityEntry2 entry = new ConfRepSecurityEntry2(data.Sid.Value, Guid.Empty, mask, ConfRepSecurityEntryType.SID, isInherited);
					entry.EntryResult = results;
					yield return entry;
				}
			}
			finally {
				foreach (nint securityDescriptor in securityDescriptors)
					Marshal.FreeHGlobal(securityDescriptor);
			}
		}

		/// <summary>
		/// A count of zero gives an empty array.
		/// </summary>
		private static EntryResult[] CreateResults(int count, EntryResult value)
		{
			EntryResult[] results = new EntryResult[count];
			for (int index = 0; index < count; index++)
				results[index] = value;
			return results;
		}

		/// <summary>
		/// Bitwise AND starting from -1 (all bits set), so the result keeps only the bits present
		/// in every mask; an empty collection returns -1.
		/// </summary>
		private int CombineMasks(ICollection<int> masks)
		{
			int combined = -1;
			foreach (int mask in masks)
				combined &= mask;
			return combined;
		}

		/// <summary>
		/// Accounts with an account domain are always accepted. Others are accepted when their
		/// DomainSid is the server's account domain, or else only when it is the Null SID
		/// (S-1-0-0).
		/// </summary>
		private bool IsDomainAccepted(AccountData data, BaseNode node)
		{
			SecurityIdentifier domainSid = data.DomainSid;
			if (!data.HasAccountDomain && domainSid != node.ServerData.AccountDomainSid)
				return domainSid == new SecurityIdentifier(WellKnownSidType.NullSid, null);
			return true;
		}

		/// <summary>
		/// Only user accounts on the local node qualify. They qualify when their domain is the
		/// node's account domain, or when no known node has that SID as an account domain that
		/// differs from its primary domain.
		/// </summary>
		private bool IsS4uComparable(AccountData data, BaseNode node, HashSet20<BaseNode> knownNodes)
		{
			if (data.Type != AccountType.User || !IsLocalNode(node))
				return false;
			if (node.ServerData.AccountDomainSid == data.DomainSid)
				return true;
			return FindNodesOfDomain(knownNodes.Keys, data.DomainSid).Count == 0;
		}

		/// <summary>
		/// Static: group membership comes from AccountData.GetFullMemberOfSet instead of a context
		/// keeper, and at most one success rule and one failure rule are added per account.
		/// </summary>
		public static FileSystemSecurity ExpandSacl(FileSystemSecurity inputFss, IEnumerable<AccountData> nulTable, BaseNode node)
		{
			FileSystemSecurity fss = null;
			if (inputFss is FileSecurity)
				fss = new FileSecurity();
			else if (inputFss is DirectorySecurity)
				fss = new DirectorySecurity();
			else
				throw new ArgumentException(Funcs.Formatter(v.mv(912336059), new object[] { inputFss.GetType().ToString() }));
			var table = new AccountTable();
			table.Replace(nulTable);
			
			foreach (var data in table.Keys) {
				if (data.Sid.AccountDomainSid==null && data.DomainSid!=node.ServerData.AccountDomainSid)
					continue;
				var rules = BuildAuditRules(inputFss,table,data,node);
				if (rules[0]!=null)
					fss.AddAuditRule(rules[0]);
				if (rules[1]!=null)
					fss.AddAuditRule(rules[1]);
			}
			return fss;
		}

		/// <summary>
		/// Always yields two entries per account, success then failure, even when their masks are
		/// zero. An entry is marked explicit only when the SID is in ownerSendEvents.
		/// </summary>
		public IEnumerable<IConfRepSecurityEntry> ExpandSacl2(FileSystemSecurity fss, AccountTable nulTable, BaseNode node, HashSet20<SecurityIdentifier> ownerSendEvents)
		{
			AccountTable table = nulTable;
			foreach (var data in table.Keys) {
				if (data.Sid.AccountDomainSid==null && data.DomainSid!=node.ServerData.AccountDomainSid)
					continue;
				int[] masks = GetAuditMasks(fss, table, data, node);
				bool isInherited = true;
				if (ownerSendEvents.Contains(data.Sid))
					isInherited = false;
				yield return new ConfRepSecurityEntry(data.Sid.Value, Guid.Empty, masks[0] & -1048577, ConfRepSecurityEntryType.AuditSuccess, isInherited);
				yield return new ConfRepSecurityEntry(data.Sid.Value, Guid.Empty, masks[1] & -1048577, ConfRepSecurityEntryType.AuditFailure, isInherited);
			}
		}

		/// <summary>
		/// Group membership is resolved against the server's account domain and, when present, its
		/// primary domain. Slot 0 is the success rule and slot 1 the failure rule; a slot stays
		/// null when no matching rule grants rights.
		/// </summary>
		private static FileSystemAuditRule[] BuildAuditRules(FileSystemSecurity fss, AccountTable table, AccountData data, BaseNode node)
		{
			var res = new FileSystemAuditRule[2];
			uint successRights = 0;
			uint failureRights = 0;
			var domainSids = new List<SecurityIdentifier>();
			domainSids.Add(node.ServerData.AccountDomainSid);
			if (node.ServerData.PrimaryDomainSid!=null) domainSids.Add(node.ServerData.PrimaryDomainSid);
			var memberOf = data.GetFullMemberOfSet(table,domainSids);
			var memberSids = new HashSet20<SecurityIdentifier>();
			memberSids.Put(data.Sid);
			foreach (var group in memberOf.Keys) {
				memberSids.Put(group.Sid);
			}
			// Both explicit and inherited audit rules are read, translated to SIDs.
			foreach (FileSystemAuditRule s in fss.GetAuditRules(true, true, typeof(SecurityIdentifier))) {
				var sr = new SecurityIdentifier(s.IdentityReference.Value);
				// Rules flagged exactly InheritOnly apply only to children, so they do not count
				// toward this object's auditing. Example: success rules granting 0x1 to the user
				// and 0x2 to one of its groups combine to 0x3.
				if (s.PropagationFlags != PropagationFlags.InheritOnly &&
					memberSids.Contains(sr)) {
					if (Funcs.HasAnyOfBits(s.AuditFlags, new AuditFlags[] { AuditFlags.Success })) {
						successRights |= (uint)s.FileSystemRights;
					}
					if (Funcs.HasAnyOfBits(s.AuditFlags, new AuditFlags[] { AuditFlags.Failure })) {
						failureRights |= (uint)s.FileSystemRights;
					}
				}
			}
			if (successRights!=0) {
				res[0] = new FileSystemAuditRule(data.Sid,(FileSystemRights)successRights,AuditFlags.Success);
			}
			if (failureRights!=0) {
				res[1] = new FileSystemAuditRule(data.Sid, (FileSystemRights)failureRights, AuditFlags.Failure);
			}
			return res;
		}

		/// <summary>
		/// Same matching as BuildAuditRules, but membership comes from contextKeeper and the raw
		/// masks are returned as [success, failure], with 0 where nothing matched.
		/// </summary>
		private int[] GetAuditMasks(FileSystemSecurity fss, AccountTable table, AccountData data, BaseNode node)
		{
			var res = new int[2];
			int failureRights = 0;
			int successRights = 0;
			var membership = contextKeeper.GetFullMembership(node, table, data);
			var memberSids = new HashSet20<SecurityIdentifier>();
			memberSids.Put(data.Sid);
			foreach (var group in membership) {
				memberSids.Put(group.Sid);
			}
			foreach (FileSystemAuditRule s in fss.GetAuditRules(true, true, typeof(SecurityIdentifier))) {
				var sr = new SecurityIdentifier(s.IdentityReference.Value);
				if (s.PropagationFlags != PropagationFlags.InheritOnly &&
					memberSids.Contains(sr)) {
					if (Funcs.HasAnyOfBits(s.AuditFlags, new AuditFlags[] { AuditFlags.Success })) {
						successRights |= (int)s.FileSystemRights;
					}
					if (Funcs.HasAnyOfBits(s.AuditFlags, new AuditFlags[] { AuditFlags.Failure })) {
						failureRights |= (int)s.FileSystemRights;
					}
				}
			}
			if (successRights!=0) {
				res[0] = successRights;
			}
			if (failureRights!=0) {
				res[1] = failureRights;
			}
			return res;
		}

		/// <summary>
		/// Results keep the order of the descriptors; ExpandDacl3 and ExpandDacl4 rely on index i
		/// matching descriptor i.
		/// </summary>
		private IList<int> GetGrantedAccess(nint hAuthClientCtx, nint ptrToSid, IList<nint> accessMasks)
		{
			List<int> listRights = new List<int>(accessMasks.Count);
			foreach (nint an in accessMasks) {
				listRights.Add(GetGrantedAccess(hAuthClientCtx, ptrToSid, an));
			}
			return listRights;
		}

		/// <summary>
		/// Throws Win32Exception when the check fails, and every caller catches it. On success the
		/// mask is read at once from the shared reply buffer.
		/// </summary>
		private int GetGrantedAccess(nint hAuthClientCtx, nint ptrToSid, nint secDesc)
		{
			nint os = IntPtr.Zero;
			if (!AuthzWrapper.NativeMethods.AuthzAccessCheck(AuthzAccessCheckFlags.Default,
				hAuthClientCtx,ref accessRequest,IntPtr.Zero,secDesc,IntPtr.Zero,0,out accessReply,os)) {
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			int br = Marshal.ReadInt32(accessReply.GrantedAccessMask);
			return br;
		}

		/// <summary>
		/// Returns the nodes whose account domain is domainSid and whose primary domain differs
		/// from that account domain.
		/// </summary>
		private ICollection<BaseNode> FindNodesOfDomain(ICollection<BaseNode> nodes, SecurityIdentifier domainSid)
		{
			return new List<BaseNode>(nodes).FindAll(n =>
				n.ServerData.AccountDomainSid == domainSid &&
				n.ServerData.PrimaryDomainSid != n.ServerData.AccountDomainSid);
		}

		/// <summary>
		/// Collects information for the local FQDN on first use and caches it in localNode.
		/// </summary>
		private BaseNode GetLocalNode()
		{
			if (localNode == null) {
				var collector = new WinServerNodeInfoCollector(null);
				localNode = collector
					.CollectNodeInfo(ServerHelper.LocalFqdn, null, new DummyExceptionListener());
			}
			return localNode;
		}

		private bool IsLocalNode(BaseNode node)
		{
			return nodeComparer.Equals(GetLocalNode(),node);
		}

		public void FreeMembershipInfo()
		{
			// Releases the cached contexts in both keepers.
			contextKeeper.FreeContexts();
			s4uContextKeeper.FreeContexts();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The keepers are disposed only when disposing is true; the three reply buffers allocated
		/// in the constructor are freed in either case.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				contextKeeper.Dispose();
				s4uContextKeeper.Dispose();
			}
			Marshal.FreeHGlobal(accessReply.GrantedAccessMask);
			Marshal.FreeHGlobal(accessReply.SaclEvaluationResults);
			Marshal.FreeHGlobal(accessReply.Error);
		}
	}
}
