/*
 * Wraps one exception given to the constructor and exposes it through both the Exception property
 * and the public _Exception field behind it.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class NoCriticalError
    {
        public Exception _Exception;

        public NoCriticalError(Exception exc)
        {
            Exception = exc;
        }

        public Exception Exception
        {
            get { return _Exception; }
            private set { _Exception = value; }
        }
    }
}
