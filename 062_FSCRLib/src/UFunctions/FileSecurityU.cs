using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;
using System.ComponentModel;
using Utils;

namespace FSCRLib.UFunctions
{
    /// <summary>
    /// Provides a wrapper for obtaining file security descriptors for files with prefixed path.
    /// </summary>
	[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public class FileSecurityU : IDisposable
    {
        private string path;
        private IntPtr handle;
        private bool _atEnd;
        private bool isSdRetrived;
        private bool openReparsePoint;
        private AccessControlSections _sections;
        private RawSecurityDescriptor rawSd;
        private byte[] rawSdBytes;

        public FileSecurityU(string path, AccessControlSections acs, bool openReparsePoint)
        {
            // The path gets the long-path prefix once here, so every later native call can take
            // paths longer than the usual limit.
            this.path = FileInfoU.AddPrefix(path);
            this._sections = acs;
            this.openReparsePoint = openReparsePoint;
        }

        public AccessControlSections AcSections
        {
            get { return this._sections; }
        }

        private IntPtr OpenReadHandle(AccessMask accessMask, bool isReparsePoint)
        {
            int errorCode;
            SecurityAttributes sAttrs = new SecurityAttributes();

            // BackupSemantics is needed for CreateFile to open a directory handle, and this class
            // serves folders as well as files.
            EFileAttributes flags = EFileAttributes.BackupSemantics;
            // With this flag the reparse point itself is opened, not its target, so the descriptor
            // read is the link's own.
            if (isReparsePoint)
                flags |= EFileAttributes.OpenReparsePoint;

            // Sharing read, write and delete lets other processes keep using the file while this
            // handle is open.
            IntPtr directoryHandle = NativeMethods.CreateFile(path,
											accessMask,
											EFileShare.Read | EFileShare.Write | EFileShare.Delete,
											ref sAttrs,
											ECreationDisposition.OpenExisting,
											flags,
											0);
            // The error code is read right after CreateFile, before any other call can overwrite
            // the last Win32 error.
            errorCode = Marshal.GetLastWin32Error();


            if (directoryHandle == NativeMethods.INVALID_HANDLE_VALUE)
                throw Win32Errors.ConvertErrorToException(errorCode, v.mv("540-2505"));

            return directoryHandle;
        }

        /// <summary>
        /// Retrives security information from the file, if it's not done yet.
        /// </summary>
        private void GetSd()
        {
            // Do nothing if we already got the security information.
            if (isSdRetrived)
                return;

            // Each requested section maps to one security-information flag. Audit maps to the
            // SACL, which needs AccessSystemSecurity on the handle, and that needs the security
            // privilege turned on.
            SecurityInformation siFlags = 0;
            if ((_sections & AccessControlSections.Group) > 0)
                siFlags |= SecurityInformation.Group;
            if ((_sections & AccessControlSections.Owner) > 0)
                siFlags |= SecurityInformation.Owner;
            if ((_sections & AccessControlSections.Audit) > 0)
                siFlags |= SecurityInformation.Sacl;
            if ((_sections & AccessControlSections.Access) > 0)
                siFlags |= SecurityInformation.Dacl;

            GetSdUsingKernelObject(siFlags);

            // The flag is set only after a read succeeds. An exception leaves it false, so the
            // next call tries again.
            isSdRetrived = true;
        }

        /// <summary>
        /// Gets the SD for the given file with the specified access mask. Uses handle.
        /// </summary>
        /// <param name="siFlags">Secutiry informaton flags.</param>
        private void GetSdUsingHandle(SecurityInformation siFlags) {
            AccessMask accessMask = AccessMask.ReadControl;
            // Reading the SACL needs AccessSystemSecurity. ReadControl alone covers only owner,
            // group and DACL.
            if ((siFlags & SecurityInformation.Sacl) > 0x00) {
                accessMask |= AccessMask.AccessSystemSecurity;
            }

            IntPtr securityDescriptor = IntPtr.Zero;
            try {
                handle = OpenReadHandle(accessMask, openReparsePoint);

                IntPtr mOwner;
                IntPtr mGroup;
                IntPtr mDacl;
                IntPtr mSacl;
                int errorCode = NativeMethods.GetSecurityInfo(handle,
                                                              SeObjectType.SeFileObject,
                                                              siFlags,
                                                              out mOwner,
                                                              out mGroup,
                                                              out mDacl,
                                                              out mSacl,
                                                              out securityDescriptor);

                if (errorCode != NativeMethods.ERROR_SUCCESS)
                    throw Win32Errors.ConvertErrorToException(errorCode, v.mv("540-2504"));

                //get the binary form of the security descriptor
                int length = NativeMethods.GetSecurityDescriptorLength(securityDescriptor);

                // The descriptor is copied into managed bytes so the native buffer can be freed in
                // the finally block.
                byte[] sd = new byte[length];
                Marshal.Copy(securityDescriptor, sd, 0, length);

                rawSdBytes = sd;
                rawSd = new RawSecurityDescriptor(sd, 0);
            } finally {
                // GetSecurityInfo allocates this buffer itself, so it is released with LocalFree,
                // not FreeHGlobal.
                if (securityDescriptor != IntPtr.Zero) {
                    NativeMethods.LocalFree(securityDescriptor);
                }
            }
        }
            
        /// <summary>
        /// Gets the SD for the given file with the specified access mask. Uses path.
        /// </summary>
        private void GetSd(SecurityInformation siFlags)
        {
            IntPtr securityDescriptor = IntPtr.Zero;
            try
            {

                int errorCode = NativeMethods.GetNamedSecurityInfo(path, 
                                                                SeObjectType.SeFileObject, 
                                                                siFlags,
                                                                out IntPtr mOwner, 
                                                                out IntPtr mGroup, 
                                                                out IntPtr mDacl, 
                                                                out IntPtr mSacl, 
                                                                out securityDescriptor);

                if (errorCode != 0)
                    throw Win32Errors.ConvertErrorToException(errorCode, v.mv("540-2503"));

                //get the binary form of the security descriptor
                int length = NativeMethods.GetSecurityDescriptorLength(securityDescriptor);

                byte[] sd = new byte[length];
                Marshal.Copy(securityDescriptor, sd, 0, length);

                rawSdBytes = sd;
                rawSd = new RawSecurityDescriptor(sd, 0);
            }
            finally
            {
                if (securityDescriptor != IntPtr.Zero)
                    NativeMethods.LocalFree(securityDescriptor);
            }
        }

        /// <summary>
        /// Gets the SD for the given file with the specified access mask. Uses the kernel object security of an opened handle.
        /// </summary>
        private void GetSdUsingKernelObject(SecurityInformation siFlags)
        {
            AccessMask accessMask = (AccessMask)0;
            // Only the rights the requested parts need are asked for. A request for just the SACL
            // opens the handle without ReadControl.
            if ((siFlags & (SecurityInformation.Owner | SecurityInformation.Group | SecurityInformation.Dacl)) > 0x00)
                accessMask |= AccessMask.ReadControl;
            if ((siFlags & SecurityInformation.Sacl) > 0x00)
                accessMask |= AccessMask.AccessSystemSecurity;

            // The first try uses 1024 bytes. If that is too small, the call reports the size it
            // needs in "needed", and the buffer is grown once to that size.
            int needed = 1024;
            IntPtr securityDescriptor = Marshal.AllocHGlobal(needed);
            try
            {
                handle = OpenReadHandle(accessMask, openReparsePoint);

                bool retCode = NativeMethods.GetKernelObjectSecurity(handle,
															(SecurityInformation)siFlags,
															securityDescriptor,
															needed,
															out needed);

                if (!retCode)
                {
                    // The error code is kept so a failure that is not a small buffer is thrown
                    // with its own code.
                    int errorCode = Marshal.GetLastWin32Error();
                    //If the buffer is too small, the return value is FALSE and
                    //GetLastError returns ERROR_INSUFFICIENT_BUFFER.
                    if (errorCode == NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                    {
                        securityDescriptor = Marshal.ReAllocHGlobal(securityDescriptor, new IntPtr(needed));

                        retCode = NativeMethods.GetKernelObjectSecurity(handle,
															            (SecurityInformation)siFlags,
															            securityDescriptor,
															            needed,
															            out needed);
                        // After the retry, the second call's error replaces the first, so the
                        // thrown exception describes the final failure.
                        if (!retCode)
                            errorCode = Marshal.GetLastWin32Error();
                    }
                    if (!retCode)
                        throw Win32Errors.ConvertErrorToException(errorCode, v.mv("540-2502"));
                }

                //get the binary form of the security descriptor
                int length = NativeMethods.GetSecurityDescriptorLength(securityDescriptor);

                byte[] sd = new byte[length];
                Marshal.Copy(securityDescriptor, sd, 0, length);

                rawSdBytes = sd;
                rawSd = new RawSecurityDescriptor(sd, 0);
            }
            finally
            {
                // This buffer came from AllocHGlobal and ReAllocHGlobal, so it goes back through
                // FreeHGlobal.
                if (securityDescriptor != IntPtr.Zero)
                    Marshal.FreeHGlobal(securityDescriptor);
            }
        }

        public IdentityReference GetOwner(Type targetType)
        {
            if (targetType == null)
                throw new ArgumentNullException(v.mv("540-2602"));
            // Only SecurityIdentifier results are supported. No SID is translated to an account
            // name.
            if (targetType != typeof(SecurityIdentifier))
                throw new NotImplementedException(targetType.ToString());

            // The descriptor is fetched lazily on first use, and later calls reuse the cached
            // copy.
            GetSd();

            return rawSd.Owner;
        }

        public IdentityReference GetGroup(Type targetType)
        {
            if (targetType == null)
                throw new ArgumentNullException(v.mv("540-2601"));
            if (targetType != typeof(SecurityIdentifier))
                throw new NotImplementedException(targetType.ToString());

            GetSd();

            return rawSd.Group;
        }
        
        [ResourceExposure(ResourceScope.Machine)]
		[ResourceConsumption(ResourceScope.Machine)]
        public RawSecurityDescriptor RawSd
        {
            get
            {
                GetSd();

                // A new descriptor is built from the cached bytes on each get, so callers can
                // change it without touching the cached one.
                return new RawSecurityDescriptor(rawSdBytes, 0);
            }
        }



        /// <summary>
        /// The SACL is written through the handle opened in GetSd. That handle has
        /// AccessSystemSecurity only when Audit is among the constructor's sections.
        /// </summary>
        public void SetSystemAcl(RawAcl sacl, ControlFlags sdControlFlagsMask, ControlFlags sdControlFlags)
        {
            GetSd();

            RawSecurityDescriptor securityDescriptor = RawSd;
            securityDescriptor.SystemAcl = sacl;
            // Bits in the mask are cleared, then the given flags are set. For example, a mask of
            // SystemAclProtected with flags of 0 removes SACL protection and keeps every other
            // bit.
            securityDescriptor.SetFlags((securityDescriptor.ControlFlags & ~sdControlFlagsMask) | sdControlFlags);

            IntPtr ptrSd = IntPtr.Zero;
            try
            {
                ptrSd = Marshal.AllocHGlobal(securityDescriptor.BinaryLength);
                byte[] Sbin = new byte[securityDescriptor.BinaryLength];
                securityDescriptor.GetBinaryForm(Sbin, 0);
                Marshal.Copy(Sbin, 0, ptrSd, Sbin.Length);

                // UnprotectedSacl lets inheritable audit entries from the parent flow in. The call
                // returns an NTSTATUS where 0 means success.
                uint ret = NativeMethods.NtSetSecurityObject(handle, SecurityInformation.Sacl | SecurityInformation.UnprotectedSacl, ptrSd);

                if (ret != 0)
                    throw Win32Errors.ConvertNtStatusToException(ret);
            }
            finally
            {
                if (ptrSd != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrSd);
            }

        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A zero handle means no descriptor was ever read, so there is nothing to close.
            if (handle != IntPtr.Zero)
            {
                if (handle != NativeMethods.INVALID_HANDLE_VALUE)
                {
                    try
                    {
                        // Close failures are swallowed so Dispose never throws.
                        if (!NativeMethods.CloseHandle(handle))
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    catch { }
                }
            }
        }
        #endregion

    }
}
