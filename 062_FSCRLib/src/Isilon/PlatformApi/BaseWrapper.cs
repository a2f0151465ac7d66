/*
 * Base for Platform API wrappers. It keeps the connection parameters, an IsiConnection built from
 * them at construction, and an API version (default 1) that subclasses use when forming request
 * names.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    abstract class BaseWrapper
    {
        private IsiConnection connection;
        private IsiConnectionParameters connectionParam;
        private int m_ApiVersion = 1;

        protected BaseWrapper(IsiConnectionParameters connectionParam)
        {
            this.connectionParam = connectionParam;
            this.connection = new IsiConnection(connectionParam);
        }

        public int ApiVersion
        {
            get { return m_ApiVersion; }
            set { m_ApiVersion = value; }
        }
        protected IsiConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }
        protected IsiConnectionParameters ConnectionParam
        {
            get { return connectionParam; }
            set { connectionParam = value; }
        }

    }
}
