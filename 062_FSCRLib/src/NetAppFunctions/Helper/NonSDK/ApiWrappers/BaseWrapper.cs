/*
 * Base for API wrappers that keep the NaConnectionParameters they were built with and an
 * NaConnection the constructor creates from them. Setting ConnectionParam later does not rebuild
 * Connection, because each property is set separately.
 */
namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public abstract class BaseWrapper
    {
        private NaConnection _connection;
        private NaConnectionParameters _connectionParam;

        protected BaseWrapper(NaConnectionParameters nacp)
        {
            this._connectionParam = nacp;
            this._connection = new NaConnection(nacp);
        }

        protected NaConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        protected NaConnectionParameters ConnectionParam
        {
            get { return _connectionParam; }
            set { _connectionParam = value; }
        }
    }
}
