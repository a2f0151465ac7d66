/*
 * Three enums whose TypeConverter attributes route display text through localizer classes. The
 * audit and file attribute enums are flags and combine, e.g. ReadOnly | Hidden is 0x3; Compressed
 * is 0x800.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace FSCRLib.EventAnalysis.Locales
{
    [Flags]
    [TypeConverter(typeof(AuditAceTypeLocalizer))]
    public enum LocalizableAuditAceTypes
    {
        None = 0,
        Success = 0x00000001,
        Failure = 0x00000002
    }

    [TypeConverter(typeof(ShareCachingLocalizer))]
    public enum LocalizableClientSideCaching
    {
        /// <summary>
        /// The caching values are exclusive settings that step by 0x10 inside mask 0x30, so value
        /// &amp; 0x30 picks the setting out of a wider flags word.
        /// </summary>
        CacheManualReint = 0x0,
        CacheAutoReint = 0x10,
        CacheVdo = 0x20,
        CacheNone = 0x30
    }

    [TypeConverter(typeof(SimpleFileAttributesLocalizer))]
    [Flags]
    public enum LocalizableSimpleFileAttributes
    {
        ReadOnly = 0x00000001,
        Hidden = 0x00000002,
        System = 0x00000004,
        Archive = 0x00000020,
        Compressed = 0x0000800,
        Offline = 0x00001000,
        ContentIndexed = 0x00002000,
        Encrypted = 0x00004000
    }
}
