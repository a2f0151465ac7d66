/*
 * Adds Seek overloads to BinaryWriter that move its underlying stream directly, one taking an
 * unsigned offset cast to long.
 */
using System.IO;

namespace FSCRLib.StaticReports.Interoperability
{
    internal static class BinaryWriterExtensions
    {
        public static long Seek(this BinaryWriter b, long e, SeekOrigin o) { return b.BaseStream.Seek(e, o); }
        
        public static long Seek(this BinaryWriter b, ulong e, SeekOrigin o) { return b.BaseStream.Seek((long)e, o); }
    }
}
