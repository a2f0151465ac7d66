#region Using section

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using UFunctionsNS;
using FSCRLib.ServerAnalysis.AdvApiWrapper;

#endregion

namespace FSCRLib.ServerAnalysis
{
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	internal class LsaPolicy : IDisposable
	{ 
		// Specific access rights for a policy object
		private string systemName;
		private PolicyObjectAccessRights policyAccessRights;
		private bool isHandleOpen = false;
		private bool disposed = false;
		private IntPtr lsaHandle = IntPtr.Zero;

		public LsaPolicy(string systemName, PolicyObjectAccessRights rights)
		{
			this.systemName = systemName;
			this.policyAccessRights = rights;
		} // public LsaPolicy(string systemName, PolicyObjectAccessRights rights)

		private void EnsureOpen()
		{
			// The policy is opened lazily on first use and at most once for each instance.
			if (!this.isHandleOpen)
			{
				this.lsaHandle = OpenPolicy(this.systemName, this.policyAccessRights);
				this.isHandleOpen = true;
			}
		} // private void EnsureOpen()

		public IntPtr DangerousGetHandle()
		{
			this.EnsureOpen();
			return this.lsaHandle;
		}

		public IntPtr GetLsaInfo(PolicyInformationClass infoClass)
		{
			this.EnsureOpen();
			IntPtr buffer = IntPtr.Zero;

			// The NT status is converted to a Win32 error code first, so Win32Exception shows a
			// readable message.
			long returnCode = AdvApiWrapper.NativeMethods.LsaNtStatusToWinError(AdvApiWrapper.NativeMethods.LsaQueryInformationPolicy(lsaHandle, infoClass, out buffer));

			// Check return code
			if (returnCode != 0)
			{
				throw new Win32Exception((int)returnCode);
			}

			// The buffer is allocated by the LSA; whoever calls this owns it and must free it.
			return buffer;
		}

		private static IntPtr OpenPolicy(string systemName, PolicyObjectAccessRights rights)
		{
			IntPtr pSystemName = IntPtr.Zero;

			// Prepare data
			LsaUnicodeString lsaUSysName = new LsaUnicodeString();

			try
			{
				// Prepare system name
				if (systemName != null)
				{
					pSystemName = Marshal.StringToHGlobalUni(systemName);

					lsaUSysName.Buffer = pSystemName;
					// The lengths are in bytes with two bytes per character; MaximumLength adds
					// room for the terminator. For example, "SRV01" gives Length 10 and
					// MaximumLength 12.
					lsaUSysName.Length = (ushort)(2 * systemName.Length);
					lsaUSysName.MaximumLength = (ushort)(lsaUSysName.Length + 2);

					// pSystemName is reused to point at the structure, while the string buffer
					// stays reachable through lsaUSysName.Buffer; both are freed in finally.
					pSystemName = Marshal.AllocHGlobal(Marshal.SizeOf(lsaUSysName));
					Marshal.StructureToPtr(lsaUSysName, pSystemName, false);
				}

				// Prepare object attributes
				LsaObjectAttributes objectAttributes = new LsaObjectAttributes();
				IntPtr tempHandlePolicy = IntPtr.Zero;

				// Open policy
				long returnCode = AdvApiWrapper.NativeMethods.LsaNtStatusToWinError(AdvApiWrapper.NativeMethods.LsaOpenPolicy(pSystemName, ref objectAttributes, rights, ref tempHandlePolicy));

				// Check return code
				if (returnCode != 0)
				{
					throw new Win32Exception((int)returnCode);
				}

				return tempHandlePolicy;
			}
			finally
			{
				// Free memory
				if (pSystemName != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pSystemName);
					Marshal.FreeHGlobal(lsaUSysName.Buffer);
				}
			}
		} // private static IntPtr OpenPolicy(string systemName, PolicyObjectAccessRights rights)



		#region dispose

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// Release unmanaged resources.
				if (lsaHandle != IntPtr.Zero && lsaHandle != UFunctionsNS.NativeMethods.INVALID_HANDLE_VALUE)
				{
					// Indicates unsuccessful method/operation
					int returnCode = -1;

					try
					{
						// Close handle
						returnCode = AdvApiWrapper.NativeMethods.LsaNtStatusToWinError(AdvApiWrapper.NativeMethods.LsaClose(lsaHandle));

						// Check return code
						if (returnCode != 0)
						{
							throw new Win32Exception((int)returnCode);
						}
					}
					catch
					{
						// Do not throw exception in dispose method.
						// If we run inside finalizer the AppDomain will exit.
					} // try
				} // if( this.lsaHandle != IntPtr.Zero && this.lsaHandle != NativeMethods.INVALID_HANDLE_VALUE )
			} // if( !this.disposed )

			// Marked disposed even when LsaClose fails, so the handle is never closed a second
			// time.
			disposed = true;
		}
		#endregion 

	} // internal class LsaPolicy : IDisposable
} // namespace FSCRLib.ServerAnalysis
