/*
 * Works with a set of named files: existence checks, listing, renaming, deleting one or all, and
 * opening FileStreams for reading or writing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.IO;

namespace SCMLib.StateInTime.Library.Common.FileStorage
{
    public interface IFileStorage
    {
        bool IsFileExists(string filename);
        IEnumerable<string> GetExistingFiles();
        void RenameFile(string oldFilename, string newFilename);
        void DeleteFile(string filename);
        void DeleteAllFiles();
        FileStream OpenRead(string filename);
        FileStream OpenWrite(string filename);
    }
}
