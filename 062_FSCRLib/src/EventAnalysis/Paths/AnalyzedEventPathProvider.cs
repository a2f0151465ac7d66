/*
 * Lets generic path code read, rewrite and copy the object path of the common AnalyzedEvent, which
 * lives in ExtEvent.ObjectName. Each method throws ArgumentNullException for a null event, while
 * ExtEvent itself is used without a check.
 */
using System;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.EventAnalysis.Common;

namespace FSCRLib.EventAnalysis.Paths
{
    /// <summary>
    /// PathProvider for <see cref="AnalyzedEvent"/>
    /// </summary>
    class AnalyzedEventPathProvider : PathProvider<AnalyzedEvent>
    {
        public override string GetPath(AnalyzedEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return obj.ExtEvent.ObjectName;
        }

        public override void SetPath(AnalyzedEvent obj, string path)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            obj.ExtEvent.ObjectName = path;
        }

        public override AnalyzedEvent Clone(AnalyzedEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // The copy comes from ShallowCopy cast back to AnalyzedEvent.
            return (AnalyzedEvent)obj.ShallowCopy();
        }
    }
}
