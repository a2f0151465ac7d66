/*
 * Base for sending record batches to one host:port through a ClientSession wrapped in an
 * AgentHelper, with subclasses building the payload in Write_. Write retries once on a fresh
 * session when the host reports the session unknown. SetHostEndpoint and ResetSession replace the
 * session so later writes use the new endpoint.
 */
using System;
using System.Collections.Generic;

using SCMLib.Streams.Util;

namespace SCMLib.Agent.Http.Impl
{
	internal abstract class HttpBulkOutput : IOutputConveyer<IEnumerable<byte[]>>, IDisposable
	{
		protected AgentHelper agentOperationsHelper;
		protected string mpId;

		private ClientSession clientSession;

		private string host;
		private int port;

		protected abstract void Write_(IEnumerable<byte[]> recordsSet);


		internal HttpBulkOutput(string host, int port, string mpId)
		{
			const bool recordFinalResult = true;
			SetHost(host);
			SetPort(port);
			this.mpId = mpId;
			clientSession = new ClientSession(host, port, recordFinalResult, AgentConfigurator.UseSSL2Host);
			agentOperationsHelper = new AgentHelper(clientSession);
		}

		public string Host
		{
			get { return host; }
		}

		private void SetHost(string value)
		{
			host = value;
		}

		public int Port
		{
			get { return port; }
		}

		private void SetPort(int value)
		{
			port = value;
		}

		public void SetHostEndpoint(string argHost, int argPort)
		{
			// Host is compared case-insensitively; the session is rebuilt only when the host or
			// port actually changes.
			if (!StringComparer.OrdinalIgnoreCase.Equals(Host, argHost) || (Port != argPort))
			{
				SetHost(argHost);
				SetPort(argPort);
				ResetSession();
			}
		}

		public virtual void Write(IEnumerable<byte[]> recordsSet)
		{
			try
			{
				Write_(recordsSet);
			}
			catch (UnknownSessionException ex)
			{
				Tracer.TraceInfo(
				$"AuditArchive: write path {this.mpId}, host {this.Host}, port {this.Port} unknown session. SessionId: {ex.SessionId}. Try reset session...");
				ResetSession();
				Write_(recordsSet);
			}
		}

		public void Flush()
		{
		}

		public void ResetSession()
		{
			// Uses the same settings as the constructor, including recordFinalResult set to true.
			clientSession.Dispose();
			clientSession = new ClientSession(Host, Port, true, AgentConfigurator.UseSSL2Host);
			agentOperationsHelper = new AgentHelper(clientSession);
		}

		public void Dispose()
		{
			clientSession?.Dispose();
		}
	}
}
