/*
 * Zips a directory-based data storage into an archive file that sits next to the folder. Compress
 * makes the storage call back into Visit, which builds the archive and stores its path; Compress
 * then returns that path. A storage that is already compressed throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.IO;

namespace Ellavan.Spa.Common.Data
{
    public sealed class CompressDataHelper : IDataStorageVisitor
    {
        private string m_extension;
        private string m_output;

        public CompressDataHelper(string extension)
        {
            Extension = extension;
        }

		public string Extension
        {
            get { return m_extension; }
            set { m_extension = value; }
        }

        public String Compress(IDataStorage<string, long> source)
        {
            if (source == null)
            	throw new ArgumentNullException( "source");

        	source.Accept(this);
            // Only the directory visit sets m_output.
            return m_output;
        }

        void IDataStorageVisitor.Visit(DirectoryDataStorage x)
        {
            if (x == null)
                throw new ArgumentNullException("x");

            var folder = x.GetFolder();
            var parentDirectory = FileUtils.GetParentDirectory(folder);
            var fileName = Path.GetFileName(folder);
            // For the folder data\run1 and the extension zip, the target is data\run1.zip in the
            // same parent directory.
            var newPath = Path.Combine(parentDirectory, Path.ChangeExtension(fileName, this.Extension));

            // An existing file at the target path is never overwritten; the call throws instead.
            if (File.Exists(newPath))
                throw new InvalidOperationException(String.Format(
                    CultureInfo.CurrentCulture, "Can't creare zip file '{0}' because it's alredy exists.", newPath));

            ZipUtils.AddDirectoryToArchive(folder, newPath, null);
            m_output = newPath;
        }

        void IDataStorageVisitor.Visit(CompressedDataStorage x)
        {
            throw new NotSupportedException();
        }
    }
}
