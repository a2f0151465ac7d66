/*
 * Path provider for the FileShares AnalyzedEvent type, named by its full namespace in each
 * signature. The path is read and written through ExtEvent.ObjectName and Clone casts ShallowCopy
 * back to that type. A null event throws ArgumentNullException, while ExtEvent is used without a
 * check.
 */
using System;
using FSCRLib.EventAnalysis.Common;
using FSCRLib.EventAnalysis.FileShares;

namespace FSCRLib.EventAnalysis.Paths
{
    class FileShareAnalyzedEventPathProvider : PathProvider<FileShares.AnalyzedEvent>
    {
        public override string GetPath(FSCRLib.EventAnalysis.FileShares.AnalyzedEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return obj.ExtEvent.ObjectName;
        }

        public override void SetPath(FSCRLib.EventAnalysis.FileShares.AnalyzedEvent obj, string path)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
           
            obj.ExtEvent.ObjectName = path;
        }

        public override FSCRLib.EventAnalysis.FileShares.AnalyzedEvent Clone(FSCRLib.EventAnalysis.FileShares.AnalyzedEvent obj)
        {
            if(obj == null)
                throw new ArgumentNullException("obj");

            return (FSCRLib.EventAnalysis.FileShares.AnalyzedEvent)obj.ShallowCopy();
        }
    }
}
