using System;

namespace RepositoryLib
{
    /// <summary>
    /// Folder names of the archive layout that AdevtFile collapses and restores around the log name.
    /// </summary>
    public static class AD_Fa_XmlCodes
    {
        public const string ADEVT_DIR = "ADEVT";
        public const string OUT_DIR = "OUT";
        /// <summary>The one-segment form of "ADEVT\OUT\" inside a file name.</summary>
        public const string AD_OUT_FOLDER = "ADEVT_OUT_";
    }
}
