/*
 * Pairs an error listener with a server name. Add passes each error unchanged to the wrapped
 * listener, and ServerName returns the name given at construction.
 */
using FSCRLib.ServerSessions;

namespace FSCRLib.ServerAnalysis
{
    internal class ServerErrorListener : IServerErrorListener, IErrorListener
    {
        private string serverName;
        private IErrorListener errorListener;

        public ServerErrorListener(string serverName, IErrorListener errorListener)
        {
            this.serverName = serverName;
            this.errorListener = errorListener;
        }

        public string ServerName
        {
            get { return serverName; }
        }

        public void Add(Error error)
        {
            errorListener.Add(error);
        }
    }
}
