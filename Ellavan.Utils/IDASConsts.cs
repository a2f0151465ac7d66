namespace Ellavan.Utils
{
    /// <summary>
    /// Names used when files are gathered from a server: the prefix of a UNC path and the
    /// extension of a saved registry hive.
    /// </summary>
    public static class IDASConsts
    {
        public const string upath = @"\\";
        public const string FILE_EXT = ".hiv";
    }
}
