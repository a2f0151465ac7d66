/*
 * Reports an FSObject's size to the external sorter as the UTF-8 byte count of its string form.
 */
using System.Text;

using FSCRLib.Streams.Util;

namespace FSCRLib.StaticReports.Interoperability
{
    internal class FsObjectSizeProvider : ExternalSorter<FSObject>.ISizeProvider
    {
        public int GetSize(FSObject x) { return Encoding.UTF8.GetByteCount(x.ToString()); }
    }
}
