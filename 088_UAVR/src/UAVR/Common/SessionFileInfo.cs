/*
 * Serializable pair of a file name and its size.
 */
#nullable disable
using System;

namespace UAVR.Common
{
    [Serializable]
    public class SessionFileInfo
    {
        public string fileName;
        public long fileSize;
    }
}
