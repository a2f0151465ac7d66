/*
 * AgentException is the plain failure type for agent deployment and protocol errors.
 * AgentOperationException keeps the inner exception's message and full text in its own fields. It
 * writes them to serialization data as OriginalMessage and DetailsMessage, reads them back in its
 * serialization constructor, and appends the text in ToString.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace FSCRLib.Agent
{
	/// <exclude/>	
	public class AgentException : ApplicationException
	{
		public AgentException()
		{
		}

		public AgentException(string message)
			: base(message)
		{
		}

		public AgentException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <exclude/>
	[Serializable()]
	public class AgentOperationException : Exception
	{
		private string _origMessage;
		private string _stackTrace;

		/// <summary>
		/// innerException must not be null, since its Message and ToString are read here.
		/// </summary>
		public AgentOperationException(string message, Exception innerException)
			: base(message)
		{
			_origMessage = innerException.Message;
			_stackTrace = innerException.ToString();
		}

		protected AgentOperationException(SerializationInfo si, StreamingContext sc) : base(si, sc)
		{
			_origMessage = si.GetString("OriginalMessage");
			_stackTrace = si.GetString("DetailsMessage");
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("OriginalMessage", _origMessage);
			info.AddValue("DetailsMessage", _stackTrace);
			base.GetObjectData(info, context);
		}

		public override string ToString()
		{
			return base.ToString() + Environment.NewLine + _stackTrace;
		}

	}

}
