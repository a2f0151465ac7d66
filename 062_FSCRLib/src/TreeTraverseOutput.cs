/*
 * Final conveyer stage that turns each DetailsExt into an FSObject, built from its Details and
 * filter mark, and passes it on. When there is no next stage, both Write and Flush do nothing.
 */
using FSCRLib.Streams.Util;
using FSCRLib.ShareAnalysis;

namespace FSCRLib
{
    internal class TreeTraverseOutput : IOutputConveyer<DetailsExt>
    {
        #region fields

        private IOutputConveyer<FSObject> next;
                
        #endregion

        #region Constructor

        public TreeTraverseOutput(IOutputConveyer<FSObject> next)
        {
            this.next = next;
        }
        #endregion

        #region IOutputStream<Details> Members

        public void Write(DetailsExt details )
        {
            if (next != null)
            {
                // A new FSObject is built per write, so later changes to the reused DetailsExt
                // don't alter objects already passed on.
                FSObject structure = new FSObject(details.Details, details.FilterMark);
                next.Write(structure);
            }
        }

        public void Flush()
        {
            if(next != null)
            {
                next.Flush();
            }
        }
        #endregion
    }
}
