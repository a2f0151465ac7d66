/*
 * Wraps a binary security descriptor so identical descriptors act as equal set or dictionary keys:
 * the hash comes from the Base64 text of the bytes, and equality compares the bytes one by one.
 */
using System;
using System.Security.AccessControl;

namespace FSCRLib.StaticReports.Interoperability
{
    internal class SdWrapper
    {
        public SdWrapper(byte[] sd)
        {
            // Building a RawSecurityDescriptor and discarding it checks the bytes; a malformed
            // descriptor throws here before any field is set.
            new RawSecurityDescriptor(sd, 0);
            _hashCode = StringComparer.Ordinal.GetHashCode(Convert.ToBase64String(sd));
            _data = sd;
        }
        
        /// <summary>
        /// Returns a fresh copy on each call, so callers cannot change the stored bytes through it.
        /// </summary>
        public byte[] BinSd { get { var retval = new Byte[_data.Length]; Array.Copy(_data, retval, retval.Length); return retval; } }
        
        public override int GetHashCode() { return _hashCode; }
        
        public override bool Equals(object obj)
        {
            SdWrapper o = obj as SdWrapper;
            
            if (o == null)
            {
                return false;
            }

            if (o._data.Length != _data.Length)
            {
                return false;
            }
            
            for (int i=0; i<_data.Length; ++i)
            {
                if (_data[i] != o._data[i])
                {
                    return false;
                }
            }
            
            return true;
        }
        
        private int _hashCode;
        private byte[] _data;
    }
}
