/*
 * Process-wide static settings for encodings, all UTF-16 by default, and for dump-file naming. The
 * fields are public and unsynchronized, and the dump extension comes from a shared helper.
 */
using Ellavan.ADA.Common;

public static class ExportSettings
{
    public static System.Text.Encoding DefaultEncoding = System.Text.Encoding.Unicode;

    public static System.Text.Encoding ImportEncoding = System.Text.Encoding.Unicode;

    public static System.Text.Encoding ExportEncoding = System.Text.Encoding.Unicode;

    public static bool IsDumpEnabled = false;

    public static string DumpPrefix = string.Empty;

    public static string DumpSuffix = string.Empty;

    public static string GetDumpFileExtension()
    {
        return Ellavan.ADA.Common.ADSnaps_Shared_functions.ecr_globals_DumpFileExt();            
    }
}
