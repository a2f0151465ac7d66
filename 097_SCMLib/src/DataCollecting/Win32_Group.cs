/*
 * Collects local groups of a server as Win32_Group objects, and for each group the accounts that
 * belong to it. Groups are found by paging through NetLocalGroupEnum or by walking the children of
 * a WinNT directory entry. Members are read by paging through NetLocalGroupGetMembers. Each
 * constructor takes a SID, a name or an IADsGroup, and sets the description, LocalAccount and
 * path. All enumerators are lazy iterators. Native buffers are freed in finally blocks. A failure
 * on one item is passed to the handler and that item is skipped, so the enumeration goes on.
 */
using EllaVan.Parsers;
using SCMLib.ServerAnalysis;
using SCMLib.ServerAnalysis.Native;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ActiveDs;
using System.Security.Principal;
using SCMLib.Properties;
using System.DirectoryServices;

namespace SCMLib.DataCollecting
{
	public class Win32_Group : Win32_Account
	{
		public const string ClassName = "Win32_Group";

		private ServerData serverData;
		private IADsGroup adsGroup;
		public readonly string InstallDate = string.Empty;
		private readonly byte sIDType = 4;
		private readonly string status = "OK";

		/// <summary>
		/// LocalAccount is true when the SID has no account domain or is in the server's account
		/// domain. FillPath runs in finally, so path is set even if the description lookup throws.
		/// </summary>
		protected Win32_Group( ServerData serverData, SecurityIdentifier group, IIdentityTranslator it )
			: base( serverData, group, it )
		{
			try {
				Comment( serverData, Caption );

				LocalAccount = SID.AccountDomainSid == null || serverData.AccountDomainSid.IsEqualDomainSid( SID );

				this.serverData = serverData;
			}
			finally {
				FillPath( serverData );
			}
		}

		protected Win32_Group( ServerData serverData, string name )
			: base( serverData, name )
		{
			this.serverData = serverData;

			// The SID is resolved before the try because the LocalAccount test needs it. If the
			// lookup throws, the exception leaves the constructor and FillPath is not run.
			SID = Win32Api.Authorization.LookupSidByAccountName( serverData.ServerName, Name );

			try {
				Comment( serverData, name );

				LocalAccount = SID.AccountDomainSid == null || serverData.AccountDomainSid.IsEqualDomainSid( SID );
			}
			finally {
				FillPath( serverData );
			}
		}

		protected Win32_Group( ServerData serverData, IADsGroup group )
			: base( serverData, group )
		{
			this.serverData = serverData;

			// With server "SRV", the result is \\SRV\root\directory\LDAP: followed by the escaped
			// Domain, the escaped Name, "Win32_Group" and .ds_sam_account_name="<SID>".
			path = string.Format( "\\\\{0}\\root\\directory\\LDAP:{1}{2}{3}.{4}=\"{5}\"",
				serverData.ServerName,
				PrivaLio.AD_Utils.EscapeString( Domain, "\\" ),
				PrivaLio.AD_Utils.EscapeString( Name, "\\" ),
				ClassName,
				"ds_sam_account_name",
				SID
			);

			this.adsGroup = group;
			this.serverData = serverData;
			// Only this constructor copies SIDType (always 4) and Status (always "OK") into
			// values.
			this.values[ "SIDType" ] = SIDType;
			this.values[ "Status" ] = Status;
		}

		protected override string className
		{
			get {
				return ClassName;
			}
		}

		/// <summary>
		/// Reads the level-1 record of the named group and copies its comment into Description. A
		/// nonzero status leaves Description as it was, and no buffer is freed in that case.
		/// </summary>
		private void Comment( ServerData a, string name )
		{
			int nStatus = NativeMethods.NetApiWrapper.NetLocalGroupGetInfo( a.ServerName, name, 1, out IntPtr ptr );

			if( nStatus != 0 ) {
				return;
			}

			try {
				var group_info = Marshal.PtrToStructure( ptr, typeof( LOCALGROUP_INFO_1 ) ) as LOCALGROUP_INFO_1;

				this.Description = group_info.Comment();
			}
			finally {
				NativeMethods.NetApiWrapper.NetApiBufferFree( ptr );
			}
		}

		public byte SIDType
		{
			get {
				return sIDType;
			}
		}

		public string Status
		{
			get {
				return status;
			}
		}

		public static IEnumerable<Win32_Group> EnumLocalGroups( ServerData serverData, ErrorHandlerWithPredefinedProvider handler )
		{
			return EnumLocalGroupsFromNA( serverData, handler );
		}

		/// <summary>
		/// Lazy pager: resumeHandle carries the position between NetLocalGroupGetMembers calls at
		/// level 2 with a size of -1. A failed call throws to the caller. A Win32Exception on a
		/// single member goes to the handler and that member is skipped.
		/// </summary>
		public IEnumerable<Win32_Account> GetMembers( ErrorHandlerWithPredefinedProvider handler, IIdentityTranslator it )
		{
			var resumeHandle = 0;
			var entriesRead = 0;
			var totalEntries = 0;
			IntPtr netapi_ptr;

			do {
				var ret = NativeMethods.NetApiWrapper.NetLocalGroupGetMembers(
					this.serverData.ServerName,
					this.Name,
					2,
					out netapi_ptr,
					-1,
					out entriesRead,
					out totalEntries,
					ref resumeHandle);

				Win32Api.NetworkManagement.ThrowExceptionForWin32Error( ret );

				try {
					for( var iter = 0; iter < entriesRead; ++iter ) {

						Win32_Account account;

						LOCALGROUP_MEMBERS_INFO_2 memberInformation = null;
						try {
							// Entries lie back to back. With a 24-byte entry, the third entry
							// (iter 2) starts 48 bytes past netapi_ptr.
							memberInformation = Marshal.PtrToStructure( new IntPtr( netapi_ptr.ToInt64() + iter * Marshal.SizeOf( typeof( LOCALGROUP_MEMBERS_INFO_2 ) ) ),
								typeof( LOCALGROUP_MEMBERS_INFO_2 ) ) as LOCALGROUP_MEMBERS_INFO_2;

							// A user that Exists confirms and a user it does not confirm both
							// become Win32_UserAccount. Any other SID usage becomes a nested
							// Win32_Group built from the SID.
							if( memberInformation.SIDUsage() == SID_NAME_USE.SidTypeUser && Win32_UserAccount.Exists( this.serverData, memberInformation.DomainAndName() ) ) {
								account = new Win32_UserAccount( this.serverData, memberInformation.DomainAndName(),
									new SecurityIdentifier( memberInformation.SIDPtr() ) );
							}
							else if( memberInformation.SIDUsage() != SID_NAME_USE.SidTypeUser ) {
								account = new Win32_Group( this.serverData, new SecurityIdentifier( memberInformation.SIDPtr() ), it );
							}
							else {
								account = new Win32_UserAccount( this.serverData, memberInformation.DomainAndName(),
									new SecurityIdentifier( memberInformation.SIDPtr() ) );
							}
						}
						catch( Win32Exception e ) {

							Tracer.TraceInfo( string.Format("{0}Unable to process member '{1}' of group '{2}'",
									Environment.NewLine,
									e.ToString(),
									memberInformation != null ? memberInformation.DomainAndName() : "<None>",
									this.Caption
									));

							handler( string.Format( Resources.LocalGroupsProvdierError, e.Message,
								memberInformation != null ? memberInformation.DomainAndName() : null ), e.NativeErrorCode );
							continue;
						}
						yield return account;
					}
				}
				finally {
					// This also runs when the caller stops iterating early and disposes the
					// iterator, so each page buffer is released.
					NativeMethods.NetApiWrapper.NetApiBufferFree( netapi_ptr );
				}
			} while( totalEntries > entriesRead );
		}

        /// <summary>
        /// Level 0 returns an array of pointers to group names. Each name becomes a Win32_Group
        /// through the name constructor, which makes further native lookups per group.
        /// </summary>
        private static IEnumerable<Win32_Group> EnumLocalGroupsFromNA( ServerData serverData, ErrorHandlerWithPredefinedProvider handler )
        {
            IntPtr localGroup;
            int dwEntriesRead;
            int dwTotalEntries;
            int resumeHandle = 0;

            do {
                var ret = NativeMethods.NetApiWrapper.NetLocalGroupEnum( serverData.ServerName, 0, out localGroup,
                    -1, out dwEntriesRead, out dwTotalEntries, ref resumeHandle );

                Win32Api.NetworkManagement.ThrowExceptionForWin32Error( ret );

                try {
                    for (var iter = 0; iter < dwEntriesRead; ++iter) {

                        Win32_Group group = null;
                        string group_name = String.Empty;

                        try
                        {
                            // Entry iter is a pointer at offset iter * IntPtr.Size. For example,
                            // on 64-bit the fourth name pointer is 24 bytes in.
                            group_name = Marshal.PtrToStringUni( Marshal.ReadIntPtr( new IntPtr( localGroup.ToInt64() + iter * IntPtr.Size )));

                            group = new Win32_Group( serverData, group_name );
                        }
                        catch ( Win32Exception e )
                        {
                            Tracer.TraceInfo( string.Format("{0}Unable to process group '{1}' on server '{2}'",
                            Environment.NewLine,
                            e.ToString(),
                            serverData.ServerName
                            ));

                            // The handler's return value is ignored here, and the group is
                            // skipped.
                            handler( string.Format( Resources.LocalGroupsProvdierError, e.Message, group_name ), e.NativeErrorCode );
                            continue;
                        }
                        yield return group;
                    }
                }
                finally {
                    NativeMethods.NetApiWrapper.NetApiBufferFree( localGroup );
                }
            } while( dwTotalEntries > dwEntriesRead );
        }

		/// <summary>
		/// Only children whose native object is an IADsGroup are yielded. Any exception is handed
		/// to the handler, and it is traced only when the handler returns true. Each child is
		/// disposed through using.
		/// </summary>
		private static IEnumerable<Win32_Group> EnumLocalGroupsFromDS( ServerData serverData, ErrorHandlerWithPredefinedProvider handler )
		{
            using (var entry = new DirectoryEntry("WinNT://" + serverData.ServerName))
			    foreach( DirectoryEntry child in entry.Children ) {
				    using (child) {
                        Win32_Group group = null;
                        try
					    {
                            if (child.NativeObject is IADsGroup group_) {
                                group = new Win32_Group( serverData, group_ );
                            }
                            else {
                                continue;
                            }

                        }
					    catch( Exception e ) {
						    string message = string.Format("{0}Unable to process group '{1}' on server '{2}'",
							    Environment.NewLine,
							    e.ToString(),
							    serverData.ServerName);

						    if( handler( string.Format( Resources.LocalGroupsProvdierError,
							        e.Message, 
								    child.Name ), ServerInfoProvider.GetVaildErrorCodeFromException(e) ) )
						    {
							    Tracer.TraceInfo( message );
						    }
						    continue;
					    }
					    yield return group;
				    }
			    }
		}

		/// <summary>
		/// Sequential Unicode layout that PtrToStructure fills from one level-2 member record: SID
		/// pointer, SID usage, then the domain and name string. The SID pointer is only valid until
		/// the page buffer is freed, so the SecurityIdentifier is built before that.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		private sealed class LOCALGROUP_MEMBERS_INFO_2
		{
			private IntPtr sid;
			private SID_NAME_USE sidUsage;
			private string domainAndName;

			public IntPtr SIDPtr()
			{
				return sid;
			}

			public void SetSIDPtr( IntPtr value )
			{
				sid = value;
			}

			public SID_NAME_USE SIDUsage()
			{
				return sidUsage;
			}

			public void SetSIDUsage( SID_NAME_USE value )
			{
				sidUsage = value;
			}

			public string DomainAndName()
			{
				return domainAndName;
			}

			public void SetDomainAndName( string value )
			{
				domainAndName = value;
			}
		}

		/// <summary>
		/// Layout for the level-1 record read by Comment: group name, then comment.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		private sealed class LOCALGROUP_INFO_1
		{
			private string name;
			private string comment;

			public string Name()
			{
				return name;
			}

			public void SetName( string value )
			{
				name = value;
			}

			public string Comment()
			{
				return comment;
			}

			public void SetComment( string value )
			{
				comment = value;
			}
		}

		private delegate int NetLocalGroupGetInfoSignature(
			string servername,
			string groupname,
			int level,
			out IntPtr bufptr);
	}
}
