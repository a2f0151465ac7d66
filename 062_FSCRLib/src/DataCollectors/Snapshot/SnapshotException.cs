/*
 * Two exceptions carry the failed object path or server name with the underlying error and build
 * their text from resource formats.
 */
using System;

namespace FSCRLib.DataCollectors.Snapshot
{
	internal class SnapshotException : Exception
	{
		protected string objectPath;

		/// <summary>
		/// The base message is null because Message is overridden; innerException must be non-null,
		/// since Message reads its text.
		/// </summary>
		public SnapshotException(string objectPath, Exception innerException)
			: base(null, innerException)
		{
			this.objectPath = objectPath;
		}

		public string ObjectPath
		{
			get
			{
				return this.objectPath;
			}
		}

		public override string Message
		{
			get
			{
				return string.Format(FSCRLib.Properties.Resources.FailedToCollectObject, objectPath, InnerException.Message);
			}
		}
	}

	internal class SnapshotOutputWriteException : Exception
	{
		protected string serverName;

		/// <summary>
		/// Same pattern as SnapshotException, keyed by server name; innerException must also be
		/// non-null here.
		/// </summary>
		public SnapshotOutputWriteException(string serverName, Exception innerException)
			: base(null, innerException)
		{
			this.serverName = serverName;
		}

		public string ServerName
		{
			get
			{
				return this.serverName;
			}
		}

		public override string Message
		{
			get
			{
				return string.Format(FSCRLib.Properties.Resources.EntryWriteFail, serverName, InnerException.Message);
			}
		}
	}


}
