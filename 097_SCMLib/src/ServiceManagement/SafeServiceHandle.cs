/*
 * Wraps a native service-manager handle so that, when owned, it is closed via CloseServiceHandle;
 * zero and minus one mark invalid handles.
 */
using System;

using Microsoft.Win32.SafeHandles;

namespace SCMLib.ServiceManagement
{
	internal class SafeServiceHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public SafeServiceHandle(IntPtr handle, bool ownsHandle)
			: base(ownsHandle)
		{
			SetHandle(handle);
		}

		protected override bool ReleaseHandle()
		{
			return ServiceController.NativeMethods.CloseServiceHandle(handle);
		}
	}
}
