/*
 * Loads a gzip-compressed index of ContainerSpec records into memory, keyed by the pair (Target,
 * Flags). The constructor decompresses the data file into a sibling file with the .indxprg suffix
 * and parses that file line by line. Only the first m_limit lines are parsed in full; GetEntry
 * re-reads a later line from the decompressed file the first time it is requested. Dispose deletes
 * the decompressed file, so GetEntry must not be called after it.
 */
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ELMLib.Helpers;

internal sealed class LogEntryCache : IDisposable
{
    private readonly string m_dataFilePath;
    private readonly string m_indexFilePath;
    private readonly Dictionary<KeyValuePair<string, uint>, ContainerSpec> m_index;
    /// <summary>
    /// This is the number of leading lines parsed in full. It comes from the SimpleTaskQuota
    /// registry value and defaults to 100000 when the key or the value is missing or is not an
    /// integer.
    /// </summary>
    private readonly int m_limit;

    public LogEntryCache(string dataFilePath)
    {
        m_dataFilePath = dataFilePath;
        m_indexFilePath = dataFilePath + ".indxprg";
        // Passes to the helper whether the process is 64-bit, which is the case when IntPtr.Size
        // is 8.
        using(RegistryKey regKey = RegistryHelper.GetProviderRegistryKey(IntPtr.Size == 8))
        {
            if(regKey != null)
            {
                object simpleTaskQuota = regKey.GetValue("SimpleTaskQuota");
                if(simpleTaskQuota == null || !int.TryParse(simpleTaskQuota.ToString(), out m_limit))
                {
                    m_limit = 100000;
                }
            }
            else
            {
                m_limit = 100000;
            }
        }

        m_index = new Dictionary<KeyValuePair<string, uint>, ContainerSpec>();
        try
        {
            if(File.Exists(dataFilePath))
            {
                Decompress();
                LoadIndex();
            }
        }
        catch(Exception ex)
        {
            // Decompression or parse failures are only traced. The cache keeps whatever entries
            // were added before the error, possibly none.
            Trace.TraceError(string.Format("PDC data corrupted, file {0}. Error {1}", dataFilePath, ex));
        }
    }

    public ContainerSpec GetEntry(KeyValuePair<string, uint> createDatum)
    {
        ContainerSpec item = null;
        if(m_index.ContainsKey(createDatum))
        {
            item = m_index[createDatum];

            // A null Title marks an entry that is not fully loaded yet. The line at Order is read
            // from the decompressed file, parsed in full and stored in place of the old entry; for
            // example, Order 4 skips four lines and parses the fifth.
            if(item.Title == null)
            {
                using(StreamReader reader = new StreamReader(m_indexFilePath))
                {
                    for(int i = 0; i != item.Order; ++i)
                    {
                        reader.ReadLine();
                    }

                    string strLine = reader.ReadLine();
                    ContainerSpec newRecord = ContainerSpec.Parse(strLine, item.Order, true);
                    m_index[createDatum] = newRecord;
                    item = m_index[createDatum];
                }
            }
        }
        return item;
    }

    private void LoadIndex()
    {
        using(StreamReader separateFile = new StreamReader(m_indexFilePath))
        {
            string strLine;
            int strLineCount = 0;

            while((strLine = separateFile.ReadLine()) != null)
            {
                ContainerSpec m_requrement = ContainerSpec.Parse(strLine, strLineCount, (strLineCount < m_limit));
                KeyValuePair<string, uint> createDatum = new KeyValuePair<string, uint>(m_requrement.Target, m_requrement.Flags);
                // When a key repeats, the first line wins. The counter still advances, so the
                // Order of every later line stays equal to its line number.
                if(!m_index.ContainsKey(createDatum))
                {
                    m_index.Add(createDatum, m_requrement);
                }

                ++strLineCount;
            }
        }
    }

    private void Decompress()
    {
        using(FileStream inputStream = File.OpenRead(m_dataFilePath))
        using(FileStream deFile = File.Create(m_indexFilePath))
        using(GZipStream decompressStream = new GZipStream(inputStream, CompressionMode.Decompress))
        {
            while(true)
            {
                // The last read returns zero, so the write before the break adds nothing.
                byte[] buffer = new byte[4096];
                int count = decompressStream.Read(buffer, 0, buffer.Length);
                deFile.Write(buffer, 0, count);
                if(count <= 0)
                    break;
            }
        }
    }
    public void Dispose()
    {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }

    protected void Dispose2(bool disposing)
    {
        if(disposing)
        {
            // Only the decompressed copy is removed; the gzip data file stays in place.
            File.Delete(m_indexFilePath);
        }
    }
}
