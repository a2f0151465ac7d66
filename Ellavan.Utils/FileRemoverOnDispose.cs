using System;
using System.IO;

namespace Ellavan.Utils
{
    /// <summary>
    /// Deletes a file when disposed (a temporary copy that lives as long as what reads it).
    /// </summary>
    public sealed class FileRemoverOnDispose : IDisposable
    {
        private string filePath;

        public FileRemoverOnDispose(string filePath)
        {
            this.filePath = filePath;
        }

        public void Dispose()
        {
            if (filePath == null)
                return;
            if (File.Exists(filePath))
                File.Delete(filePath);
            filePath = null;
        }
    }
}
