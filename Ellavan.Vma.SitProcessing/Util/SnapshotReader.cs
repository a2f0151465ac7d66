using System.Collections.Generic;
using System.IO;
using System.Text;
using Ellavan.Common.Compression;
using Ellavan.Vma.Common;

namespace Ellavan.Vma.SitProcessing.Util
{
    /// <summary>
    /// The objects of a snapshot file (one zip entry of UTF-16 lines; meta lines skipped).
    /// </summary>
    public static class SnapshotReader
    {
        public static IEnumerable<CRVMObject> ReadObjects(string snapshotFile)
        {
            using (var zip = new ZipArchiveStream(snapshotFile, CompressionMode.Decompress, false))
            {
                zip.GetNextEntry();
                using (var reader = new StreamReader(zip, Encoding.Unicode))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length == 0 || line.StartsWith(SnapshotHelper.GetMetaInfoPrefix()))
                            continue;
                        var obj = new CRVMObject(line);
                        obj.FillFields();
                        yield return obj;
                    }
                }
            }
        }
    }
}
