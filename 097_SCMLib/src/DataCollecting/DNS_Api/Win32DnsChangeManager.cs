/*
 * Reads DNS server zone records from native memory and turns zone-change audit events into change
 * records. The two sequential structs mirror an older and a newer native zone-information layout.
 * They keep string fields as raw pointers, which their properties decode through
 * Utf8ToCharMarshaler, and IP4_ARRAY walks a counted array of IPv4 addresses. Utf8ToCharMarshaler
 * converts strings both ways as zero-terminated UTF-8 buffers in the global heap.
 * DnsInstanceAnalyzedEvent classifies a raw event by its ID, and ConvertToChange then builds an
 * ScEvent from that classification and the event's user, domain and time.
 */
using System;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using SCMLib.EventAnalysis.Events;
using SCMLib.DatabaseManagement;
using System.Collections.Generic;

namespace SCMLib.DataCollecting.DNS_Api
{
    /// <summary>
    /// Field order and sizes must match the native layout exactly, because the struct is filled by
    /// copying raw memory; inserting, removing or reordering a field shifts every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DnsRpcZoneInfoW2K
    {
        // UTF8 string
        private IntPtr pszZoneName;
        internal int dwZoneType;
        internal int fReverse;
        internal int fAllowUpdate;
        internal int fPaused;
        internal int fShutdown;
        internal int fAutoCreated;
        internal int fUseDatabase;
        // UTF8 string
        private IntPtr pszDataFile;
        // DNS_IP4_ARRAY*
        internal IntPtr aipMasters;
        internal int fSecureSecondaries;
        internal int fNotifyLevel;
        // DNS_IP4_ARRAY*
        internal IntPtr aipSecondaries;
        // DNS_IP4_ARRAY*
        internal IntPtr aipNotify;
        internal int fUseWins;
        internal int fUseNbstat;
        internal int fAging;
        internal int dwNoRefreshInterval;
        internal int dwRefreshInterval;
        internal int dwAvailForScavengeTime;
        // DNS_IP4_ARRAY*
        internal IntPtr aipScavengeServers;
        /// <summary>
        /// The reserved slots are kept so the managed struct spans the same bytes as the native
        /// one.
        /// </summary>
        internal int pvReserved1;
        internal int pvReserved2;
        internal int pvReserved3;
        internal int pvReserved4;
        /// <summary>
        /// Decodes on every read rather than once, so the native buffer must still be valid when
        /// the property is used; a null pointer yields null.
        /// </summary>
        internal string ZoneName
        {
            get { return Utf8ToCharMarshaler.MarshalNativeToString(pszZoneName); }
        }

        internal string DataFile
        {
            get { return Utf8ToCharMarshaler.MarshalNativeToString(pszDataFile); }
        }
    }

    /// <summary>
    /// This layout opens with a structure version and a reserved word, so every field it shares
    /// with DnsRpcZoneInfoW2K sits two ints later; it also adds forwarder, local master and
    /// directory partition fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DnsRpcZoneInfoLonghorn
    {
        internal int dwRpcStructureVersion;
        internal int dwReserved0;
        // UTF8 string
        private IntPtr pszZoneName;
        internal int dwZoneType;
        internal int fReverse;
        internal int fAllowUpdate;
        internal int fPaused;
        internal int fShutdown;
        internal int fAutoCreated;
        internal int fUseDatabase;
        // UTF8 string
        private IntPtr pszDataFile;
        // DNS_IP4_ARRAY*
        internal IntPtr aipMasters;
        internal int fSecureSecondaries;
        internal int fNotifyLevel;
        // DNS_IP4_ARRAY*
        internal IntPtr aipSecondaries;
        // DNS_IP4_ARRAY*
        internal IntPtr aipNotify;
        internal int fUseWins;
        internal int fUseNbstat;
        internal int fAging;
        internal int dwNoRefreshInterval;
        internal int dwRefreshInterval;
        internal int dwAvailForScavengeTime;
        // DNS_IP4_ARRAY*
        internal IntPtr aipScavengeServers;
        internal int dwForwarderTimeout;
        internal int fForwarderSlave;
        // DNS_IP4_ARRAY*
        internal IntPtr aipLocalMasters;
        internal int dwDpFlags;
        // UTF8 string
        private IntPtr pszDpFqdn;
        /// <summary>
        /// Unlike the UTF-8 pointers, the zone DN is a UTF-16 string that the runtime marshals
        /// straight into a managed string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string pwszZoneDn;
        internal int dwLastSuccessfulSoaCheck;
        internal int dwLastSuccessfulXfr;
        internal int fQueuedForBackgroundLoad;
        internal int fBackgroundLoadInProgress;
        /// <summary>
        /// A bool field with no MarshalAs is marshaled as a four-byte Win32 BOOL, so it takes the
        /// same space as the int fields around it.
        /// </summary>
        internal bool fReadOnlyZone;
        internal int dwLastXfrAttempt;
        internal int dwLastXfrResult;

        internal string ZoneName
        {
            get { return Utf8ToCharMarshaler.MarshalNativeToString(pszZoneName); }
        }

        internal string DataFile
        {
            get { return Utf8ToCharMarshaler.MarshalNativeToString(pszDataFile); }
        }
        internal string DpFqdn
        {
            get { return Utf8ToCharMarshaler.MarshalNativeToString(pszDpFqdn); }
        }
    }

    /// <summary>
    /// Only the count and the first address are declared; the remaining addresses follow
    /// contiguously in native memory, which is why GetIp reads them by offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IP4_ARRAY
    {
        internal int AddrCount;
        internal int AddrArray;

        internal static IPAddress[] GetIp(IntPtr addrArray)
        {
            List<IPAddress> addreses = new List<IPAddress>();
            IP4_ARRAY array = (IP4_ARRAY)Marshal.PtrToStructure(addrArray, typeof(IP4_ARRAY));
            // Addresses start one int past the count; for AddrCount 2 the loop reads offsets 4 and
            // 8 from the array's start.
            int s = sizeof(int);
            for (int i = 0; i < array.AddrCount; i++)
            {
                // The 32-bit value is cast to uint before widening, so a set high bit does not
                // turn into a negative long.
                IPAddress address = new IPAddress((uint)Marshal.ReadInt32(new IntPtr(addrArray.ToInt64() + s)));
                addreses.Add(address);
                s += sizeof(int);
            }
            return addreses.ToArray();
        }
    }

    internal class Utf8ToCharMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// The cookie is ignored and each call returns a fresh marshaler.
        /// </summary>
        private static ICustomMarshaler GetInstance(string cookie)
        {
            return new Utf8ToCharMarshaler();
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
                Marshal.FreeHGlobal(pNativeData);
        }

        public int GetNativeDataSize()
        {
            // A value of -1 tells the marshaler that the native data has no fixed size.
            return -1;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            string val;
            if (!(ManagedObj is string))
                throw new ArgumentOutOfRangeException("ManagedObj must be either a string or StringBuilder", ManagedObj.GetType(), null);
            val = ManagedObj as string;
            if (val == null)
                return IntPtr.Zero;
            byte[] valEncoded = System.Text.Encoding.UTF8.GetBytes(val);
            // For "ab" the two UTF-8 bytes grow to three, and the next line writes the terminating
            // zero explicitly.
            Array.Resize(ref valEncoded, valEncoded.Length + 1);                       // Array contains automatically NULL trailing zero
            valEncoded[valEncoded.Length - 1] = 0x00;
            // The buffer comes from the global heap, so CleanUpNativeData releases it with
            // FreeHGlobal.
            IntPtr buf = Marshal.AllocHGlobal(valEncoded.Length);
            Marshal.Copy(valEncoded, 0, buf, valEncoded.Length);
            return buf;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            IntPtr o = pNativeData;
            return MarshalNativeToString(o);
        }

        internal static string MarshalNativeToString(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return null;
            // The ANSI read only measures the length up to the terminating zero; that many bytes
            // are then copied raw and decoded as UTF-8.
            var len = Marshal.PtrToStringAnsi(pNativeData).Length;
            var retVal = new byte[len];
            Marshal.Copy(pNativeData, retVal, 0, len);
            return System.Text.Encoding.UTF8.GetString(retVal);
        }
    }
}

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Classifies DNS zone audit events as modifications or removals and packages them as change
    /// records.
    /// </summary>
    internal class DnsInstanceAnalyzedEvent : AnalyzedEventBase<DnsInstanceEvent>
    {
        private readonly string _zoneName;

        public DnsInstanceAnalyzedEvent(DnsInstanceEvent rawEvent, string zoneName)
            : base(rawEvent)
        {
            _zoneName = zoneName;
        }

        private string ZoneName
        {
            get { return _zoneName; }
        }

        public override string ObjectPath => "DNS Zone -";

        protected override void AnalyzeEvent()
        {
            ObjectTypeValue = "DNSZone";

            // IDs outside both lists leave ChangeTypeValue as it already was.
            switch (SomeEvent.EventId)
            {
                case 9:
                case 1610:
                case 1611:
                case 1612:
                case 1613:
                case 1614:
                case 1615:
                case 1630:
                case 1631:
                    ChangeTypeValue = ChangeType.Modified;
                    break;

                case 10:
                case 1618:
                case 1619:
                case 1620:
                case 1621:
                case 1622:
                case 1623:
                case 1634:
                case 1635:
                    ChangeTypeValue = ChangeType.Removed;
                    break;
            }
        }

        internal ScEvent ConvertToChange()
        {
            SubjectData whodata;
            var change = new ScEvent
            {
                ObjectPath = Funcs.Combine(@"\\DNS_SERVER", "DNS Zone -"),
                ObjectPathLocal = ObjectPath
            };
            whodata = new SubjectData(System.IO.Path.Combine(SomeEvent.Domain, SomeEvent.User), SomeEvent.Time);
            whodata.WhoAccuracy = PropertyAccuracy.DefinedMethod;
            whodata.WhenAccuracy = PropertyAccuracy.DefinedMethod;
            change.WhoData.Add(whodata);
            change.ChangeType = ChangeTypeValue;
            change.ObjectType = ObjectTypeValue;
            return change;
        }
    }
}
