using System;
using System.Runtime.InteropServices;
using static LocalPolicyEditor.PolicyAuditEventsInfoMarshaller;

namespace LocalPolicyEditor
{
    /// <summary>
    /// PolicyAuditEventsInfo marshaller class
    /// </summary>
    public class PolicyAuditEventsInfoMarshaller : ICustomMarshaler
    {
        /// <summary>
        /// POLICY_AUDIT_EVENTS_INFO structure definition
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        protected class POLICY_AUDIT_EVENTS_INFO
        {
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL by default for a sequential class.
            /// </summary>
            public bool AuditingMode;
            public IntPtr EventAuditingOptions;
            public uint MaximumAuditEventCount;
        }

        private delegate void NativeCleanUpAction(IntPtr pNativeData);
        private NativeCleanUpAction cleanup;

        /// <summary>
        /// LsaFreeMemory
        /// </summary>
        /// <param name="ptr"></param>
        /// <returns>NTSTATUS</returns>
        [DllImport("Advapi32.dll", PreserveSig = true)]
        private static extern int LsaFreeMemory(IntPtr ptr);

        /// <summary>
        /// Generic marshaller instance accessor
        /// </summary>
        /// <param name="cookie">Ignid parameter</param>
        /// <returns>The ICustomMarshaler object to be used for marshaling.</returns>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            // We don't use the cookie, so we can ignore it
            return new PolicyAuditEventsInfoMarshaller();
        }


        /// <summary>
        /// The CleanUpManagedData method is called by the interop marshalling services to enable a custom marshaller to free any resources allocated within the MarshalManagedToNative method. The CleanUpManagedData method is only called for a CustomMarshaler if the MarshalManagedToNative method is called.
        /// </summary>
        /// <param name="ManagedObj">The object to be destroyed.</param>
        public void CleanUpManagedData(object ManagedObj)
        {
            // No special action is necessary
        }

        /// <summary>
        /// Frees the unmanaged data using the clean-up action of the last marshalling
        /// </summary>
        /// <param name="pNativeData">pNativeData</param>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // Uses the cleanup chosen by the last marshal call, so one instance must not
            // interleave calls in both directions; calling this before any marshal call throws a
            // NullReferenceException.
            cleanup(pNativeData);
        }

        /// <summary>
        /// Frees unmanaged data allocated by LSA
        /// </summary>
        /// <param name="pNativeData"></param>
        public void CleanUpForeignNativeData(IntPtr pNativeData)
        {
            // Data returned by LsaQueryInformationPolicy belongs to LSA and must be freed with
            // LsaFreeMemory, not FreeHGlobal.
            Policy.ThrowExceptionForWin32Error(Policy.LsaNtStatusToWinError(LsaFreeMemory(pNativeData)));
        }

        /// <summary>
        /// Frees unmanaged data allocated by MarshalManagedToNative
        /// </summary>
        /// <param name="pNativeData">pNativeData</param>
        public void CleanUpOwnNativeData(IntPtr pNativeData)
        {
            // The options array was allocated separately, so it is freed through the pointer
            // stored inside the structure before the structure itself is freed.
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(new IntPtr((long)pNativeData + (long)Marshal.OffsetOf(typeof(POLICY_AUDIT_EVENTS_INFO), "EventAuditingOptions"))));
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <summary>
        /// Gets the size of the native data
        /// </summary>
        /// <returns>An integer value representing the number of bytes the managed type requires when converted to the native type.</returns>
        public int GetNativeDataSize()
        {
            return Marshal.SizeOf(typeof(POLICY_AUDIT_EVENTS_INFO));
        }

        /// <summary>
        /// Converts a PolicyAuditEventsInfo object to unmanaged data
        /// </summary>
        /// <param name="ManagedObj">The PolicyAuditEventsInfo object to be converted to unmanaged data.</param>
        /// <returns>An IntPtr that represents a pointer to the newly allocated unmanaged memory. The unmanaged memory allocated is a 
        /// native LPT POLICY_AUDIT_EVENTS_INFO structure</returns>
        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // The 'as' cast yields null for any other type, and the next line would then throw.
            PolicyAuditEventsInfo obj = ManagedObj as PolicyAuditEventsInfo;
            POLICY_AUDIT_EVENTS_INFO nativeSD = new POLICY_AUDIT_EVENTS_INFO();
            nativeSD.AuditingMode = obj.AuditingMode;
            nativeSD.MaximumAuditEventCount = (uint)obj.AuditEventTypeInformation.Count;
            // Each option is written as a 4-byte int; example: 9 categories take 36 bytes.
            nativeSD.EventAuditingOptions = Marshal.AllocHGlobal(4 * obj.AuditEventTypeInformation.Count);
            for (int i = 0; i < obj.AuditEventTypeInformation.Count; ++i)
            {
                // The array position is the event-type number, so keys must be 0 through Count-1
                // or the lookup throws.
                Marshal.WriteInt32(nativeSD.EventAuditingOptions, i * 4, (int)obj.AuditEventTypeInformation[(AuditEventType)i]);
            }
            IntPtr pNativeData = Marshal.AllocHGlobal(Marshal.SizeOf(nativeSD));
            // fDeleteOld is false because the memory is fresh and holds no structure yet.
            Marshal.StructureToPtr(nativeSD, pNativeData, false);
            // Records that this buffer came from AllocHGlobal so CleanUpNativeData frees it that
            // way.
            cleanup = CleanUpOwnNativeData;
            return pNativeData;
        }

        /// <summary>
        /// Converts unmanaged POLICY_AUDIT_EVENTS_INFO data to a PolicyAuditEventsInfo object
        /// </summary>
        /// <param name="pNativeData">An IntPtr that represents a pointer to the unmanaged POLICY_AUDIT_EVENTS_INFO block of memory.</param>
        /// <returns>An object representing the specified unmanaged POLICY_AUDIT_EVENTS_INFO block of memory.</returns>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            POLICY_AUDIT_EVENTS_INFO nativeData = (POLICY_AUDIT_EVENTS_INFO)Marshal.PtrToStructure(pNativeData, typeof(POLICY_AUDIT_EVENTS_INFO));
            PolicyAuditEventsInfo result = new PolicyAuditEventsInfo();
            result.AuditingMode = nativeData.AuditingMode;
            // Reads as many entries as LSA reports; a value with no matching AuditEventType member
            // is still stored under its number.
            for (int i = 0; i < nativeData.MaximumAuditEventCount; ++i)
            {
                result.AuditEventTypeInformation[(AuditEventType)i] = (AuditEventOption)Marshal.ReadInt32(nativeData.EventAuditingOptions, i * 4);
            }
            // Records that this buffer belongs to LSA so CleanUpNativeData frees it with
            // LsaFreeMemory.
            cleanup = CleanUpForeignNativeData;
            return result;
        }
    }
}
