/*
 * Pairs one uploader of audit nodes with its own cancellation source, both created in the
 * constructor so the uploader receives that source's token. Start launches the uploader and
 * returns its thread id, Stop asks the uploader to stop before cancelling the token, Join waits
 * with a timeout, and Dispose releases both.
 */
using Ellavan.Common.Logger;
using Ellavan.AuditCore;
using Ellavan.WSA.Common;
using System;

namespace SCMLib.HostImpl.AuditArchive
{
	/// <summary>
	/// Owns the audit archive's uploader thread and the cancellation source passed to it.
	/// </summary>
	public sealed class AuditArchiveUploader : IDisposable
	{
		Uploader<IACNode> uploader;
		ICancellationTokenSource cts;

		public const string TraceSourceId = "AuditArchiveUploader";

		public AuditArchiveUploader()
		{
			this.cts = new SCMLib.ThreadManagement.CancellationTokenSource();

			this.uploader = new Uploader<IACNode>(TraceSourceId, cts.Token);
		}

		public int Start()
		{
			this.uploader.Start();
			return this.uploader.ThreadId;
		}

		public void Stop()
		{
			this.uploader.Stop();
			this.cts.Cancel();
		}

		public bool Join(int timeOut)
		{
			return this.uploader.Join(timeOut);
		}

		internal Uploader<IACNode> Uploader
		{
			get { return this.uploader; }
		}

		public void Dispose()
		{
			if (uploader != null)
				uploader.Dispose();
			if (this.cts != null)
				this.cts.Dispose();
		}

	}
}
