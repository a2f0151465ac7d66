/*
 * Serializable header with a version number and two strings defaulting to empty.
 */
using System;

namespace PrivaLio.DataBase
{
    [Serializable]
    public class RepFileHeader
    {
        public int iVersion;
        public string configurationDN = String.Empty;
        public string schemaDN = String.Empty;
    }
}
