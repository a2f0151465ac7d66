/*
 * Callback that receives a new node together with an error listener for reporting problems.
 */
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;

namespace FSCRLib.Impl
{
    public interface INodeListener
    {
        void OnNewNode(BaseNode node, IErrorListener iel);
    }
}
