/*
 * Holds one container's identifier, a separate zero-session identifier and a list of session
 * records, and renders them as multi-line text. The list is created once in the constructor, and
 * after that only its contents change.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
	public class StateInTimeContainerInfo
	{
		private Guid containerGuid;

		private Guid nullIdentifier;

		private readonly List<StateInTimeSessionInfo> sessions;

		public Guid ContainerGuid
		{
			get
			{
				return this.containerGuid;
			}
			set
			{
				this.containerGuid = value;
			}
		}

		public Guid ZeroSessionIdentificator
		{
			get
			{
				return this.nullIdentifier;
			}
			set
			{
				this.nullIdentifier = value;
			}
		}

		/// <summary>
		/// Returns the live list and has no setter, so callers add or remove sessions on it
		/// directly instead of replacing it.
		/// </summary>
		public List<StateInTimeSessionInfo> Sessions
		{
			get
			{
				return this.sessions;
			}
		}

		public StateInTimeContainerInfo()
		{
			this.sessions = new List<StateInTimeSessionInfo>();
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			object[] containerGuid = new object[] { this.ContainerGuid };
			stringBuilder.AppendFormat("Container Guid = {0}", containerGuid);
			stringBuilder.AppendLine();
			object[] zeroSessionIdentificator = new object[] { this.ZeroSessionIdentificator };
			stringBuilder.AppendFormat("ZeroSession Guid = {0}", zeroSessionIdentificator);
			stringBuilder.AppendLine();
			stringBuilder.AppendLine("StateInTimeSessionInfo :");
			// With no sessions the text ends at the header line, and each session adds its own two
			// lines.
			foreach (StateInTimeSessionInfo info in this.Sessions)
			{
				stringBuilder.AppendLine(info.ToString());
			}
			return stringBuilder.ToString();
		}
	}
}
