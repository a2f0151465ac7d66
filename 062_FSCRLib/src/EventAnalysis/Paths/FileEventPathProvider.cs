/*
 * Maps PathProvider onto FileEvent: the path is ObjectName, read and written directly, and Clone
 * casts ShallowCopy back to FileEvent. Each method throws ArgumentNullException for a null event.
 */
using System;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Paths
{
    /// <summary>
    /// PathProvider for <see cref="FileEvent"/> class
    /// </summary>
    class FileEventPathProvider : PathProvider<FileEvent>
    {
        public override string GetPath(FileEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return obj.ObjectName;
        }

        public override void SetPath(FileEvent obj, string path)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            obj.ObjectName = path;
        }

        public override FileEvent Clone(FileEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return (FileEvent)obj.ShallowCopy();
        }
    }
}
