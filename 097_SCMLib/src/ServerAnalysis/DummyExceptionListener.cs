/*
 * Listener whose OnError does nothing, so every reported exception is dropped.
 */
using System;
using SCMLib.ServerSessions.Listeners;
using System.ServiceProcess;

namespace SCMLib.ServerAnalysis {
    public class DummyExceptionListener : IExceptionListener {
        public void OnError(Exception ex) {
        }
    }
}
