/*
 * Event arguments that carry one file name, set at construction and read-only afterward.
 */
using System;

namespace Ellavan.Spa.Core.Reports
{
    public class FileEventArgs : EventArgs
    {
        public FileEventArgs(string fileName)
        {
            _FileName = fileName;
        }

        public string FileName
        {
            get { return _FileName; }
        }

        #region Private

        string _FileName;

        #endregion
    }
}
