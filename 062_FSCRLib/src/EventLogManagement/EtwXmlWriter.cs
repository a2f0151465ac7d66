/*
 * Writes event XML strings into a zip file through ZipWriter with a StringToBinary converter.
 * Before the first string, it opens one entry named after the output file's own name, taken from
 * its full path; Flush, Close and Dispose are passed straight to the inner writer.
 */
using FSCRLib.Streams.Util;
using System;
using System.IO;

namespace FSCRLib.EventLogManagement
{
    internal class EtwXmlWriter : IOutputConveyer<string>, IDisposable
    {
        private FSCRLib.Streams.Util.Writers.ZipWriter<string> _inner;
        /// <summary>
        /// Guards PutEntry so it runs once, on the first Write; a writer that is never written to
        /// never calls it.
        /// </summary>
        private bool _nameWritten;


        public EtwXmlWriter(string fileName)
        {
            _inner = new Streams.Util.Writers.ZipWriter<string>(fileName, new DataCollectors.StringToBinary());
        }

        public string FullFileName
        {
            get { return _inner.FullFileName; }
        }

        private void WriteNameEntry()
        {
            if (_nameWritten)
                return;

            _inner.PutEntry(Path.GetFileName(_inner.FullFileName));
            _nameWritten = true;
        }

        public void Write(string t)
        {
            WriteNameEntry();
            _inner.Write(t);
            

        }

        public void Flush()
        {
            _inner.Flush();
        }

        public void Close()
        {
            _inner.Close();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// From the finalizer path nothing is released, since the inner writer is a managed object
        /// with its own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            
            if (this._inner != null)
                this._inner.Dispose();
        }
    }
}
