/*
 * Forwards each reported Error to a DataSaver, locking on that saver so concurrent Add calls reach
 * AddError one at a time.
 */
using FSCRLib.ServerSessions;

namespace FSCRLib
{
    class ErrorListener : IErrorListener
    {
        DataSaver dataSaver;
        public ErrorListener(DataSaver dataSaver)
        {
            this.dataSaver = dataSaver;
        }

        public void Add(Error newError)
        {
            lock (dataSaver)
            {
                this.dataSaver.AddError(newError);
            }
        }
    }
}
