/*
 * Reads a snapshot file line by line, hands each line to a SnapshotParser and sends the collected
 * values to a ConfRepGeneralWorkflow in batches. Subclasses supply how the stream is opened and
 * closed. Before reading, the parser's session date is set from the file name. Whenever the batch
 * reaches the configured maximum it is saved, cleared and followed by a garbage collection call,
 * and the remainder is saved after the last line. The stream is closed on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PrivaLio;
using System.Diagnostics;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public abstract class SnapshotProcessor
    {
        /// <summary>
        /// Batch threshold. One line can add several values, so a saved batch may exceed it.
        /// </summary>
        private int _mxRecords; // Maximum count of records for using passed to GetParsedObjectList
        // If count == this number, sending to the database using object bwtpd
        private string _domain; // Current domain. By default, sending to the database using object bwtpd
        private ConfRepGeneralWorkflow _bwtpd;
        private SnapshotParser _spprs;

        protected StreamReader stream;

        protected abstract StreamReader GetStream(string fileName);
        protected abstract void CloseStream();
        public SnapshotProcessor(int mxRecords, ConfRepGeneralWorkflow writerToDB, SnapshotParser snapParser)
        {
            _mxRecords = mxRecords;
            _bwtpd = writerToDB;
            _spprs = snapParser;
            _domain = _spprs.Domain;
        }

        public void SnapshotToDatabase(string fileName)
        {
            SnapshotToDatabase(fileName, _domain, _bwtpd);
        }

        public void SnapshotToDatabase(string fileName, string domain, ConfRepGeneralWorkflow writerToDB)
        {
            List<IConfRepPropertyValue> objects = new List<IConfRepPropertyValue>();

            try
            {
                stream = GetStream(fileName);

                // An empty file is logged and skipped without touching the parser or the writer.
                if (stream.Peek() < 0)
                {
                    Trace.TraceError("SnapshotProcessor did not read records from the file {0}", fileName);
                    CloseStream();
                    return;
                }

                _spprs.SessionDate = AD_Utils.ParseDateTime(fileName, string.Empty);

                string str;
                str = stream.ReadLine();


                while (str != null)
                {
                    objects.AddRange(_spprs.GetParsedObjectList(str));
                    if (objects.Count >= _mxRecords)
                    {
                        writerToDB.SaveSnapshotToDatabase(objects);
                        objects.Clear();
                        AD_Utils.Perform_GC();
                    }
                    str = stream.ReadLine();
                }
                // Принудительная запись недозаписанных объектов после завершения обработки файла
                if (objects.Count >= 0)
                {
                    // The preceding condition holds for every count, so the remainder is saved
                    // even when it is empty.
                    writerToDB.SaveSnapshotToDatabase(objects);
                    objects.Clear();
                    AD_Utils.Perform_GC();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                CloseStream();
            }
        }
    }
}
