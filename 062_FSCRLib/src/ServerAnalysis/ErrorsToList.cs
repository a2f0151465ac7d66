/*
 * Adapters that route errors into collections or output conveyers. ErrorsToList and ErrorsToList6
 * turn each exception into an Error of severity Error, with a fixed source and the exception
 * message. ErrorsToList2 stores the raw exceptions. ErrorsToList3, ErrorsToList4 and ErrorsToList5
 * pass Error entries on to a collection, a filtered collection or a given conveyer. ErrorsToList
 * through ErrorsToList4 lock around each write, while ErrorsToList5 and ErrorsToList6 do not.
 */
#region Using section

using System;
using System.Collections.Generic;

using FSCRLib.Common;
using FSCRLib.ServerSessions;

#endregion

namespace FSCRLib.ServerAnalysis
{
	internal class ErrorsToList : IExceptionListener
	{
		private IErrorListener errList;
		private string source;
		/// <summary>
		/// The collection is wrapped in ErrorsToList3, so OnError locks that wrapper while the
		/// wrapper in turn locks the collection.
		/// </summary>
		public ErrorsToList(string source, ICollection<Error> errList)
		{
			this.source = source;
			this.errList = new ErrorsToList3(errList);
		}
		public ErrorsToList(string source, IErrorListener errList)
		{
			this.source = source;
			this.errList = errList;
		}
		#region IExceptionListener Members
		public void OnError(Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");

			lock(errList)
			{
				errList.Add(new Error(SeverityLevel.Error, source, ex.Message));
			}
			// Only the message reaches the list; the full exception text, with its stack trace,
			// goes to the trace after the lock is released.
			Tracer.TraceFormatInfo(ex.ToString());
		}

		#endregion
	} // internal class ErrorsToList : IExceptionListener

	public class ErrorsToList2 : IExceptionListener
	{
		/// <summary>
		/// The initial empty list is always replaced by the constructor argument, which then also
		/// serves as the lock object.
		/// </summary>
		private ICollection<Exception> errList = new List<Exception>();

		public ErrorsToList2(ICollection<Exception> errList)
		{
			this.errList = errList;
		}

		#region IExceptionListener Members

		public void OnError(Exception ex)
		{
 			lock(this.errList)
			{
				this.errList.Add(ex);
			}
		}

		#endregion
	}

	public class ErrorsToList3 : IErrorListener
	{
		private ICollection<Error> errList = new List<Error>();

		public ErrorsToList3(ICollection<Error> errList)
		{
			this.errList = errList;
		}

		#region IErrorListener Members

		public void Add(Error err)
		{
			lock(this.errList)
			{
				this.errList.Add(err);
			}
		}

		#endregion
	}

	public class ErrorsToList4 : IErrorListener
	{
		private Streams.Util.IOutputConveyer<Error> errOutput;

		public ErrorsToList4(ICollection<Error> errList, Streams.Util.Filters.IFilter<Error> errFilter)
		{
			Streams.Util.Writers.CollectionOutput<Error> collectionOutput = new Streams.Util.Writers.CollectionOutput<Error>(errList);
			// The filter builds the conveyer that sits in front of the collection, so Add writes
			// through the filter and Flush is passed on to it.
			this.errOutput = errFilter.CreateOutputConveyer(collectionOutput);
		}

		#region IErrorListener Members

		public void Add(Error err)
		{
			lock (this.errOutput)
			{
				this.errOutput.Write(err);
			}
		}

		public void Flush()
		{
			lock (this.errOutput)
			{
				this.errOutput.Flush();
			}
		}

		#endregion
	}

	public class ErrorsToList5 : IErrorListener
	{
		private Streams.Util.IOutputConveyer<Error> errOutput;

		public ErrorsToList5(Streams.Util.IOutputConveyer<Error> errOutput)
		{
			this.errOutput = errOutput;
		}

		#region IErrorListener Members

		public void Add(Error err)
		{
			this.errOutput.Write(err);
		}

		public void Flush()
		{
			this.errOutput.Flush();
		}

		#endregion
	}

	internal class ErrorsToList6 : IExceptionListener
	{
		private Streams.Util.IOutputConveyer<Error> errOutput;
		private string source;
		public ErrorsToList6(string source, Streams.Util.IOutputConveyer<Error> errOutput)
		{
			this.source = source;
			this.errOutput = errOutput;
		}
		#region IExceptionListener Members
		public void OnError(Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");

			this.errOutput.Write(new Error(SeverityLevel.Error, this.source, ex.Message));
		}
		#endregion
	} // internal class ErrorsToList6 : IExceptionListener
} // namespace FSCRLib.ServerAnalysis
