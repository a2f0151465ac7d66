/*
 * Exposes the lines of a gzip-compressed text file as a lazy sequence. Each enumeration reopens
 * the file, decompresses it as it is read, yields one line per step and closes all three streams
 * when enumeration ends or is disposed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

internal sealed class GzipLineReader : IEnumerable<string>, IEnumerable
{
    string _string = null;
    public GzipLineReader(string s)
    {
        _string = s;
    }
    public IEnumerator<string> GetEnumerator()
    {
        return FileLines(_string).GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    static IEnumerable<string> FileLines(string file)
    {
        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (GZipStream gs = new GZipStream(fs, CompressionMode.Decompress))
        using (StreamReader sr = new StreamReader(gs))
        {
            // EndOfStream is checked before every read, so an empty file yields no lines.
            while (!sr.EndOfStream)
            {
                yield return sr.ReadLine();
            }

        }
    }
}
