/*
 * Hands callers a disposable view of a shared remote activator. Through it they can create
 * MarshalByRefObject instances in the host process, call static methods there, disconnect remote
 * objects, and copy access tokens into the host. Dispose raises OnDisposed once, which lets the
 * owning manager track live clients. Every remoting call checks disposal first, and the token
 * duplication works through the Win32 DuplicateHandle wrapper together with the host process
 * handle given at construction.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using remotinghost.Internal;
using remotinghost.Internal.Native;

namespace remotinghost
{
    public class RemoteActivatorClient : IDisposable
    {
        internal RemoteActivatorClient(RemoteActivatorServer server, IntPtr remoteProcessHandle)
        {
            this.server = server;
            this.remoteProcessHandle = remoteProcessHandle;
        }

        /// <summary>
        /// The token copy in the host may only be impersonated and queried, not duplicated or
        /// adjusted.
        /// </summary>
        private const TokenAccessRights DefaultDublicateAccessTokenRights = TokenAccessRights.TOKEN_IMPERSONATE | TokenAccessRights.TOKEN_QUERY;

        /// <summary>
        /// The server creates the object in the host process, and the caller gets back a proxy cast
        /// to T.
        /// </summary>
        public T CreateInstance<T>(params object[] args) where T : MarshalByRefObject
        {
            this.ThrowIfDisposed();
            return (T)this.server.Activate(typeof(T), args);
        }

        public R StaticInvoke<T, R>(string method, params object[] args)
        {
            this.ThrowIfDisposed();
            return (R)this.server.StaticInvoke(typeof(T), method, args);
        }

        public R StaticInvoke<R>(Type type, string method, params object[] args)
        {
            this.ThrowIfDisposed();
            return (R)this.server.StaticInvoke(type, method, args);
        }

        /// <summary>
        /// Runs RemotingServices.Disconnect inside the host process, so the remote object's
        /// server-side registration is removed there.
        /// </summary>
        public bool Disconnect(MarshalByRefObject obj)
        {
            this.ThrowIfDisposed();
            return this.StaticInvoke<bool>(typeof(RemotingServices), "Disconnect", obj);
        }

        /// <summary>
        /// The returned value is a handle number valid only inside the host process. It is meant to
        /// be passed to remote code, not used locally. The caller still owns the original handle.
        /// </summary>
        public IntPtr DuplicateAccessTokenForRemoteUsing(IntPtr accessTokenHandle)
        {
            IntPtr currentProcessHandle = Process.GetCurrentProcess().Handle;
            IntPtr localAccessTokenHandle = accessTokenHandle;

            // The source handle comes from the current process and the target is the cached host
            // handle. The copy is not inheritable.
            bool success = NativeMethods.DuplicateHandle(
                currentProcessHandle,
                localAccessTokenHandle,
                this.remoteProcessHandle,
                out IntPtr accessTokenHandleInRemoteProcess,
                (int)DefaultDublicateAccessTokenRights,
                false, // const BOOL bInheritHandle,
                0);

            if (!success)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return accessTokenHandleInRemoteProcess;
        }

        /// <summary>
        /// A second call does nothing. The event fires before the flag is set, and the manager's
        /// handler runs synchronously inside this call.
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }
            
            this.OnDisposed(this, new RemoteActivatorClientEventArgs(this));
            this.isDisposed = true;
        }

        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        internal event EventHandler<RemoteActivatorClientEventArgs> OnDisposed;

        private bool isDisposed;
        private readonly IntPtr remoteProcessHandle;
        private readonly RemoteActivatorServer server;
    }

    /// <summary>
    /// Carries the client being disposed, so one handler can serve many clients.
    /// </summary>
    class RemoteActivatorClientEventArgs : EventArgs
    {
        public RemoteActivatorClientEventArgs(RemoteActivatorClient client)
        {
            this.client = client;
        }

        public RemoteActivatorClient Client => this.client;

        private readonly RemoteActivatorClient client;
    }
}
