/*
 * Describes one site binding as IP, port, host header and SSL flag, defaulting to "*", 80 and an
 * empty header; equality and hashing use IP, port and header only, so bindings that differ only in
 * IsSsl count as equal.
 */
using System;
using System.DirectoryServices;

namespace PrivaLio.IISHelper
{
    public sealed class SiteBindings
    {
        public bool IsSsl { get; set; }
        public int Port { get; set; } = 80;
        public string Header { get; set; } = string.Empty;
        public string Ip { get; set; } = "*";

        public override int GetHashCode()
        {
            return Ip.GetHashCode() ^ Port ^ Header.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SiteBindings))
            {
                return false;
            }

            var other = (SiteBindings) obj;
            if (other.Ip.Equals(Ip) && other.Port.Equals(Port))
            {
                return other.Header.Equals(Header);
            }

            return false;
        }

        public override string ToString()
        {
            // Example: the default values format as "*:80:", with the empty header last.
            string fmt = "{0}:{1}:{2}";
            return string.Format(fmt, Ip, Port, Header);
        }
    }
}
