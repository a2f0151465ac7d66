/*
 * Builds a node for a named server by handing the options to ServerHelper, with errors gathered
 * into the caller's list through ErrorsToList2.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.ServerAnalysis {
    [Serializable]
    public class BaseNode : ServerNode {
        public static BaseNode CollectNodeInfo(string serverName, ServerDiscoveryOptions opt, List<Exception> errList) {
            return ServerHelper.CollectNodeInfo(serverName, opt, new ErrorsToList2(errList));
        }
    }
}
