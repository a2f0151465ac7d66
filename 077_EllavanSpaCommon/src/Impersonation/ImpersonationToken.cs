using System;

namespace Ellavan.Spa.Common.Impersonation
{
	/// <summary>
	/// Owns a Windows logon token handle and closes it on Dispose.
	/// </summary>
	public sealed class ImpersonationToken : IDisposable
	{
		private IntPtr tokenHandle;

		public ImpersonationToken(IntPtr tokenHandle)
		{
			this.tokenHandle = tokenHandle;
		}

		public IntPtr TokenHandle
		{
			get { return this.tokenHandle; }
		}

		public void Dispose()
		{
			if (this.tokenHandle != IntPtr.Zero)
			{
				NativeMethods.CloseHandle(this.tokenHandle);
				this.tokenHandle = IntPtr.Zero;
			}
		}
	}
}
