using System;
using System.Net;
using System.Runtime.InteropServices;

namespace SCMLib.ComSec
{
	internal class ComHelper
	{
		internal static readonly Guid IUnknownGuid = new Guid("00000000-0000-0000-C000-000000000046");

		private const uint COLE_DEFAULT_AUTHN_SERVICE = uint.MaxValue;
		private const uint COLE_DEFAULT_AUTHZ_SERVICE = uint.MaxValue;

		/// <summary>
		/// Adjust the proxy security on the given client object to allow impersonation and delegation based on whether we are running
		/// as a user or as local system.
		/// </summary>
		public static void EnableCloaking(Object proxy, Guid proxyInterfaceId)
		{
			int hr = 0;
			IntPtr unknownPtr = IntPtr.Zero;
			// GetIUnknownForObject adds a reference, so this pointer must be released once the
			// interface has been queried.
			IntPtr unknownProxyPtr = Marshal.GetIUnknownForObject(proxy);

			hr = Marshal.QueryInterface(unknownProxyPtr, ref proxyInterfaceId, out unknownPtr);
			// Released before the result is checked so the reference is not leaked when
			// QueryInterface fails.
			Marshal.Release(unknownProxyPtr);
			if (0 != hr)
			{
				throw Marshal.GetExceptionForHR(hr);
			}

			// The blanket is set on the queried interface pointer; setting it on IUnknown alone
			// would leave calls through that interface with the default security.
			hr = NativeMethods.CoSetProxyBlanket(
				unknownPtr, 
				COLE_DEFAULT_AUTHN_SERVICE,
				COLE_DEFAULT_AUTHZ_SERVICE,
				IntPtr.Zero,
				RpcAuthNLevel.Default,
				RpcImpLevel.Default,
				IntPtr.Zero,
				EoAuthNCap.DynamicCloaking);

			// Released before the result is checked, so both success and failure paths drop the
			// reference taken by QueryInterface.
			Marshal.Release(unknownPtr);

			if (hr != 0)
				throw Marshal.GetExceptionForHR(hr);
		}


		/// <summary>
		/// Create a remote instance of a COM object
		/// </summary>
		internal static object CreateInstance(Guid clsId, string serverName, NetworkCredential authInfo)
		{
			COSERVERINFO CoServerInfo = new COSERVERINFO();

			// set up the COSERVERINFO struct
			CoServerInfo.pwszName = serverName;

			CoServerInfo.pAuthInfo = IntPtr.Zero;

			// set up the Multi QI struct
			Guid g = IUnknownGuid;

			MULTI_QI[] results = null;
			GCHandle gch = new GCHandle();
			try 
			{
				// The IID must stay pinned while CoCreateInstanceEx reads it through the raw
				// address in MULTI_QI.
				gch = GCHandle.Alloc(g, GCHandleType.Pinned);

				results = new MULTI_QI[1];
				results[0].iid = gch.AddrOfPinnedObject();
				results[0].pItf = null;
				results[0].hr = 0;

				// With no server name the object is created in-process on this machine.
				uint context = CLSCTX.CLSCTX_INPROC_SERVER;

				// remote server with cloaking enabled
				if (serverName!=null)
					context = CLSCTX.CLSCTX_REMOTE_SERVER | 0x100000u;

				// make the cross-machine call
				NativeMethods.CoCreateInstanceEx(ref clsId, null, context, ref CoServerInfo, 1, results);
			} 
			finally 
			{
				if (gch.IsAllocated)
					gch.Free();
			}

			// The per-interface result is checked rather than the call's own return value, which
			// is ignored.
			int hr = (int)results[0].hr;
			if (0 != hr)
				throw Marshal.GetExceptionForHR(hr);

			return results[0].pItf;
		}
	}
}
