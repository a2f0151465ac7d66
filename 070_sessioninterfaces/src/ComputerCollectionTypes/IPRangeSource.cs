using System;
using System.Collections.Generic;
using System.Net;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// An IPv4 address held as its number (a.b.c.d is a*2^24 + b*2^16 + c*2^8 + d).
    /// </summary>
    [Serializable]
    public class IP : IComparable<IP>
    {
        private uint value;

        public IP()
        {
        }

        public IP(uint value)
        {
            this.value = value;
        }

        public IP(byte[] bytes)
        {
            this.value = ((uint)bytes[0] << 24) | ((uint)bytes[1] << 16) | ((uint)bytes[2] << 8) | bytes[3];
        }

        public IP(IPAddress address) : this(address.GetAddressBytes())
        {
        }

        public uint Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// The four bytes, most significant first.
        /// </summary>
        public byte[] ToBytes()
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public int CompareTo(IP other)
        {
            return value.CompareTo(other.value);
        }

        public override bool Equals(object obj)
        {
            IP other = obj as IP;
            return other != null && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return new IPAddress(ToBytes()).ToString();
        }
    }

    /// <summary>
    /// The addresses from StartIP to EndIP, both included.
    /// </summary>
    [Serializable]
    public class IPRange
    {
        private IP startIP = new IP();
        private IP endIP = new IP();

        public IPRange()
        {
        }

        public IPRange(byte[] start, byte[] end)
        {
            startIP = new IP(start);
            endIP = new IP(end);
        }

        public IP StartIP
        {
            get { return startIP; }
            set { startIP = value; }
        }

        public IP EndIP
        {
            get { return endIP; }
            set { endIP = value; }
        }

        /// <summary>
        /// A range holds at least one address and does not start at 0.0.0.0.
        /// </summary>
        public bool Validate()
        {
            return startIP.Value != 0 && startIP.CompareTo(endIP) <= 0;
        }

        public bool Contains(IP ip)
        {
            return startIP.CompareTo(ip) <= 0 && ip.CompareTo(endIP) <= 0;
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", startIP, endIP);
        }
    }

    /// <summary>
    /// The computers of an address range, less the excluded ranges.
    /// </summary>
    [Serializable]
    public class IPRangeSource : SharedObjectSource
    {
        private IPRange includeRange = new IPRange();
        private List<IPRange> excludeRanges = new List<IPRange>();

        public IPRangeSource()
        {
        }

        public IPRangeSource(IPRange includeRange, List<IPRange> excludeRanges)
        {
            this.includeRange = includeRange;
            this.excludeRanges = excludeRanges;
        }

        public IPRange IncludeRange
        {
            get { return includeRange; }
            set { includeRange = value; }
        }

        public List<IPRange> ExcludeRanges
        {
            get { return excludeRanges; }
            set { excludeRanges = value; }
        }

        public override string ToString()
        {
            return includeRange.ToString();
        }

        public override string ToStringEx()
        {
            return includeRange.ToString();
        }

        public override string SourceTypeName
        {
            get { return "IP address range"; }
        }

        public override bool Validate(out string str)
        {
            bool isValid = includeRange.Validate();
            str = isValid ? string.Empty : "The address range is not valid: " + includeRange;
            return isValid;
        }

        public override object Clone()
        {
            IPRangeSource copy = new IPRangeSource();
            copy.includeRange = new IPRange(includeRange.StartIP.ToBytes(), includeRange.EndIP.ToBytes());
            foreach (IPRange range in excludeRanges)
                copy.excludeRanges.Add(new IPRange(range.StartIP.ToBytes(), range.EndIP.ToBytes()));
            return copy;
        }

        public override bool Equals(object other)
        {
            IPRangeSource os = other as IPRangeSource;
            return os != null && os.GetType() == GetType() && os.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Every address of the included range, in order, that no excluded range holds.
        /// </summary>
        public static IEnumerable<IP> GetAllAddresses(IPRangeSource source)
        {
            for (ulong value = source.IncludeRange.StartIP.Value; value <= source.IncludeRange.EndIP.Value; value++)
            {
                IP ip = new IP((uint)value);
                if (!source.ExcludeRanges.Exists(range => range.Contains(ip)))
                    yield return ip;
            }
        }
    }
}
