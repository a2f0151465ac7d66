/*
 * Wraps a binary security identifier. Equality compares the raw bytes, and the string form is
 * computed on first request.
 */
using System.Security.Principal;

internal sealed class SecurityIdentity
{
    public readonly byte[] sidBytes;
    private string _stringSid;

    public SecurityIdentity(byte[] sid)
    {
        this.sidBytes = sid;
    }

    public string ToSidString()
    {
        if (this._stringSid == null)
        {
            // The bytes are parsed from offset 0, and the string is cached so later calls skip the
            // parse.
            this._stringSid = new SecurityIdentifier(this.sidBytes, 0).Value;
        }

        return this._stringSid;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        return this.EqualsSid(obj as SecurityIdentity);
    }

    public bool EqualsSid(SecurityIdentity other)
    {
        if (other == null)
        {
            return false;
        }

        if (this.sidBytes.Length != other.sidBytes.Length)
        {
            return false;
        }

        return ArrayHelpers.BytesEqual(this.sidBytes, other.sidBytes);
    }

    public override int GetHashCode()
    {
        // Sums the bytes, so SIDs holding the same bytes in another order hash alike. Equal SIDs
        // always get equal hashes, and EqualsSid still decides real equality.
        int result = 0;
        foreach (byte t in this.sidBytes)
        {
            result += t;
        }

        return result;
    }
}
