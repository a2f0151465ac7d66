using System;

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    /// <summary>
    /// One report recipient. Equality and hash use Email only (ordinal), so a set of recipients
    /// holds each address once.
    /// </summary>
    public class Recipient : IEquatable<Recipient>
    {
        public string Email { get; set; }

        public bool Enabled { get; set; }

        public override int GetHashCode()
        {
            return Email == null ? 0 : Email.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Recipient);
        }

        public bool Equals(Recipient other)
        {
            return other != null && Email == other.Email;
        }
    }
}
