/*
 * Exception listeners that record the exceptions they receive. ErrorsToList wraps each exception
 * as an Error and hands it to an error listener. By default that listener is ErrorsToList3, which
 * appends the Error to a collection the caller supplies. ErrorsToList2 keeps the raw exceptions
 * instead.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions.Listeners
{
    class ErrorsToList: IExceptionListener
    {
        IErrorListener errors;
        string From;

        public ErrorsToList(string from, ICollection<Error> errorList)
        {
            this.From = from;
            errors = new ErrorsToList3(errorList);
        }
        public ErrorsToList(string from, IErrorListener listener)
        {
            this.From = from;
            errors = listener;
        }
        public void OnError(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex");
            // The lock is on the listener object, and ErrorsToList3 also locks its collection, so
            // concurrent OnError calls add entries one at a time. Only the message is stored; the
            // full exception text goes to the trace.
            lock (errors)
            {
                errors.Add(new Error(SeverityLevel.Error, From, ex.Message));
            }
            Tracer.TraceFormatInfo(ex.ToString());
        }

    }

    public class ErrorsToList2: IExceptionListener
    {
        ICollection<Exception> exErrors = new List<Exception>();
        public ErrorsToList2(ICollection<Exception> errList)
        {
            exErrors = errList;
        }
        #region IExceptionListener Members

        public void OnError(Exception ex)
        {
            exErrors.Add(ex);
        }

        #endregion
    }

    [Serializable]
    class ErrorsToList3 : IErrorListener
    {
        ICollection<Error> errors = new List<Error>();

        public ErrorsToList3(ICollection<Error> errors)
        {
            this.errors = errors;
        }

        #region IErrorListener Members

        public void Add(Error err)
        {
            lock (errors)
            {
                errors.Add(err);
            }
        }
        #endregion
    }
}
