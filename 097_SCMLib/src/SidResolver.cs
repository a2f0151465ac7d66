using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Permissions;
using SCMLib.ServerAnalysis;

namespace SCMLib
{
	/// <summary>
	/// SidResolver performs LookupAccountSid-called. 
	/// 
	/// SidResolver - client must always check exception LastError.
	/// </summary>
	[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
	public class SidResolver
	{
		/// <summary>
		/// Names of the machines asked in turn; the first one that resolves a SID wins, so order
		/// sets priority.
		/// </summary>
		private IEnumerable<string> _computers;

		public SidResolver( IEnumerable<string> computers )
		{
			_computers = computers;
		}


		public SidResolver( )
		{
			// A single null entry makes LookupAccountSid use the local computer, so the loop still
			// runs once.
			_computers = new string[ 1 ];
		}


		public IEnumerable<string> Computers
		{
			// Returns a copy, so callers cannot change the list the lookups walk.
			get { return new List< string >( _computers ); }
		}


		/// <summary>
		/// Drops all previously cached requests.
		/// </summary>
		public void Clear( )
		{
			_map.Clear( );
			LastError = null;
		}


		/// <summary>
		/// Cached result of one lookup; the map stores null instead of an Entity for a SID that
		/// failed.
		/// </summary>
		private sealed class Entity
		{
			private string _name;
			private ServerAnalysis.Native.SID_NAME_USE _sidNameUse;


			public Entity( string name, ServerAnalysis.Native.SID_NAME_USE sidNameUse )
			{
				_name = name;
				_sidNameUse = sidNameUse;
			}


			public string Name
			{
				get { return _name; }
			}


			public SCMLib.ServerAnalysis.Native.SID_NAME_USE Type
			{
				get { return _sidNameUse; }
			}
		}

		/// <summary>
		/// The exception thrown while calls LookupAccountSid.
		/// 
		/// The exception is reset on every new resolving.
		/// </summary>
		public Exception LastError
		{
			get
			{
				return _lastError;
			}

			set
			{
				_lastError = value;
			}
		}


		/// <summary>
		/// Resolves SID into an account name (domain\name) if possible.
		/// </summary>		
		/// <param name="sid">
		/// The SID to resolve.
		/// </param>
		/// <param name="name">
		/// The resolved name.
		/// </param>
		/// <returns>True if the SID has resolved successfully, false - otherwise.
		/// </returns>
		public bool ResolveSid( string sid, out string name )
		{
			try
			{
				// A malformed SID string throws in the SecurityIdentifier constructor; it is
				// caught here and reported through LastError and a false return.
				return ResolveSid( new SecurityIdentifier( sid ), out name );
			}
			catch ( Exception exception )
			{
				LastError = exception;
				name = null;
				return false;
			}
		}


		/// <summary>
		/// Resolves SID into an account name (domain\name) if possible.
		/// </summary>
		/// <param name="binarySidForm">
		/// The SID to resolve.
		/// </param>
		/// <param name="name">
		/// The resolved name.
		/// </param>
		/// <returns>True if the SID has resolved successfully, false - otherwise.
		/// </returns>
		public bool ResolveSid( byte [ ] binarySidForm, out string name )
		{
			// Unlike the string overload, a bad byte array throws out of this method instead of
			// setting LastError.
			return ResolveSid( new SecurityIdentifier(binarySidForm, 0), out name);
		}
		
		
		/// <summary>
		/// Resolves SID into an account name (domain\name) if possible.
		/// </summary>
		/// <param name="sidIden">
		/// The SID to resolve.
		/// </param>
		/// <param name="name">
		/// The resolved name.
		/// </param> 
		/// <returns>True if the SID has resolved successfully, false - otherwise.
		/// </returns>
		public bool ResolveSid( SecurityIdentifier sidIden, out string name )
		{
			return ResolveSid( sidIden, out name, out SCMLib.ServerAnalysis.Native.SID_NAME_USE _ );
		}
		
		
		/// <summary>
		/// Resolves SID into an account name (domain\name) if possible.
		/// </summary>
		/// <param name="sidIden">
		/// The SID to resolve.
		/// </param>
		/// <param name="name">
		/// The resolved name.
		/// </param>
		/// <param name="sidType">
		/// The SID type.
		/// </param>
		/// <returns>True if the SID has resolved successfully, false - otherwise.
		/// </returns>
		public bool ResolveSid( SecurityIdentifier sidIden, out string name, out SCMLib.ServerAnalysis.Native.SID_NAME_USE sidType )
		{
			if ( sidIden == null )
			{
				throw new ArgumentNullException( "sidIden" );
			}

			// Outputs and LastError are reset first so a cached hit or a failure never leaves
			// values from an earlier call.
			name = null;
			bool retVal = false;
			LastError = null;
			sidType = 0;

			// Both successes and failures are cached, so a SID that failed once is never retried
			// until Clear is called.
			if ( !_map.ContainsKey( sidIden ) )
			{
				var bytes = new byte [ sidIden.BinaryLength ];
				sidIden.GetBinaryForm( bytes, 0 );

				var domainName = new System.Text.StringBuilder( );
				// Both buffers start at their default capacity; a name longer than that makes the
				// first call fail with the buffer-too-small error handled below.
				uint cchDomainName = ( uint ) domainName.Capacity;

				var name0 = new System.Text.StringBuilder( );
				uint cchName = ( uint ) name0.Capacity;

				foreach ( var computer in _computers )
				{
					// The same length variables are passed to every computer, so after a retry
					// they hold the sizes reported by an earlier machine.
					if ( SCMLib.ServerAnalysis.Native.NativeMethods.AdvApiWrapper.LookupAccountSid( computer, bytes, name0, ref cchName, domainName, ref cchDomainName, out sidType ) )
					{
						retVal = true;
						break;
					}

					// 0x7A is the Win32 insufficient-buffer error; the call has written the needed
					// lengths into cchName and cchDomainName.
					if ( Marshal.GetLastWin32Error( ) == 0x7A )
					{
						// Buffers are grown to the reported lengths and the lookup is repeated
						// once on the same computer.
						domainName.EnsureCapacity( ( int ) cchDomainName );
						name0.EnsureCapacity( ( int ) cchName );

						if ( SCMLib.ServerAnalysis.Native.NativeMethods.AdvApiWrapper.LookupAccountSid( computer, bytes, name0, ref cchName, domainName, ref cchDomainName, out sidType ) )
						{
							retVal = true;
							break;
						}

						// Only a failure on the retry is recorded; a first-call failure with any
						// other error moves on to the next computer without setting LastError.
						LastError = new Win32Exception( Marshal.GetLastWin32Error( ) );
					}
				}

				if ( retVal )
				{
					// Prefer "domain\name"; if only one part came back, that part alone is the
					// name, and if both are empty the lookup counts as failed.
					if ( !string.IsNullOrEmpty( domainName.ToString( ) ) && !string.IsNullOrEmpty( name0.ToString( ) ) )
					{
						name = Funcs.Formatter( "{0}\\{1}", domainName.ToString( ), name0.ToString( ) );
					}
					else if ( !string.IsNullOrEmpty( domainName.ToString( ) ) )
					{
						name = domainName.ToString( );
					}
					else if ( !string.IsNullOrEmpty( name0.ToString( ) ) )
					{
						name = name0.ToString( );
					}
					else
						retVal = false;
				}
				// The cached entry keeps the resolved name and type, so a repeat call returns them
				// without another native call.
				_map[ sidIden ] = retVal ? new Entity( name, sidType ) : null;
			}
			else
			{
				var entity = _map[ sidIden ];
				retVal = entity != null;

				if ( retVal )
				{
					name = entity.Name;
					sidType = entity.Type;
				}
			}

			return retVal;
		}

		private Dictionary< SecurityIdentifier, Entity > _map = new Dictionary< SecurityIdentifier, Entity >( );

		private Exception _lastError;
	}
}
