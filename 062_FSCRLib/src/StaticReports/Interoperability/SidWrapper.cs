/*
 * Wraps a SID as its binary form so it can serve as a hash key; the hash comes from
 * SecurityIdentifier, and equality from ServerHelper.NativeEqualSid on the stored bytes.
 */
using System.Security.Principal;

using FSCRLib.ServerAnalysis;

namespace FSCRLib.StaticReports.Interoperability
{
    internal class SidWrapper
    {
        public SidWrapper(SecurityIdentifier sid)
        {
            // Only the binary form and hash are kept, not the SecurityIdentifier itself.
            _sidBin = new byte[sid.BinaryLength];
            sid.GetBinaryForm(_sidBin, 0);
            _hashCode = sid.GetHashCode();
        }
        
        public override int GetHashCode() { return _hashCode; }
        
        public override bool Equals(object obj)
        {
            SidWrapper o = obj as SidWrapper;
            
            if (o == null)
            {
                return false;
            }
            
            if (object.ReferenceEquals(o, this))
            {
                return true;
            }
            
            return ServerHelper.NativeEqualSid(o._sidBin, _sidBin);
        }
        
        private byte[] _sidBin;
        private int _hashCode;
    }
}
