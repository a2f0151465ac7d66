using System;
using System.Runtime.InteropServices;

namespace SCMLib.SSLCertification
{
    /// <summary>NCryptKeyName, one key container the storage provider enumerates.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NCryptKeyName
    {
        public string pszName;
        public string pszAlgid;
        public int dwLegacyKeySpec;
        public int dwFlags;
    }
}
