/*
 * Serves the host side of an HTTP agent session. Each incoming HttpListenerContext is attached to
 * the session, its request body (optionally gzip) is read and deserialized from UTF-8 XML into an
 * AgentMessage, and the reply is written back on that same context, which is then closed and
 * detached. Open must be called before reading or writing; it stamps the activity time and builds
 * the session cookie that every reply carries. The session also keeps disposable resources keyed
 * by Guid and disposes them with itself.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace SCMLib.Agent.Http
{
	internal class HostSession : Session
	{
		#region Member variables

		/// <summary>
		/// Name of the cookie that carries the session Guid on every reply written by WriteMessage.
		/// </summary>
		internal const string SessionCookieName = "SessionId";

		/// <summary>
		/// Resources registered against this session; Dispose(true) disposes every value still held
		/// here.
		/// </summary>
		private readonly Dictionary<Guid, IDisposable> resources =
			new Dictionary<Guid, IDisposable>();

		/// <summary>
		/// Current request being served; WriteMessage sets it back to null once the reply is sent,
		/// so each context is answered at most once.
		/// </summary>
		private HttpListenerContext context;

		/// <summary>
		/// Built once in Open from the session id and appended to each response.
		/// </summary>
		private Cookie cookieSet;

		private bool closeRequestedEarlier;

		protected DateTime lastMessageTime;

		protected TimeSpan maxInactivityTime = TimeSpan.FromSeconds(60);

		#endregion


		#region Constructors

		public HostSession(HttpListenerContext context)
		{
			this.context = context;
			sessionId = Guid.NewGuid();
		}

		#endregion


		#region Public properties and methods

		public HttpListenerContext Context
		{
			set
			{
				// A different context replacing an unanswered one closes the old response, so that
				// client is not left waiting.
				if (context != null && context != value)
				{
					context.Response.Close();
				}
				context = value;
			}
		}

		public TimeSpan Overrunning
		{
			// Negative while within the limit. For example, last message 75 s ago with the 60 s
			// default gives +15 s.
			get { return DateTime.UtcNow - lastMessageTime - maxInactivityTime; }
		}


		public IPEndPoint ClientEndPoint
		{
			get
			{
				// The local copy keeps the null check and the use on the same object even if the
				// field is cleared between them.
				var context = this.context;
				if (context == null)
					return null;

				return context.Request.RemoteEndPoint;
			}
		}

		internal bool IsCloseRequested
		{
			get { return closeRequestedEarlier; }
			set { closeRequestedEarlier = value; }
		}

		public void AddResources(Guid id, IDisposable resource)
		{
			// Dictionary.Add throws on a duplicate id.
			resources.Add(id, resource);
		}

		public bool TryGetResourceById(Guid id, out IDisposable resource)
		{
			return resources.TryGetValue(id, out resource);
		}

		public bool RemoveResource(Guid id)
		{
			return resources.Remove(id);
		}

		public override Guid Open()
		{
			// A session opens at most once; after Close it cannot be reopened.
			if (isClosed)
				throw new InvalidOperationException("Cannot reopen closed session.");

			if (isOpened)
				throw new InvalidOperationException("Session already opened");

			// Starting lastMessageTime at creation means Overrunning counts idle time from Open
			// until the first message arrives.
			creationTime = DateTime.UtcNow;
			lastMessageTime = creationTime;

			cookieSet = new Cookie(SessionCookieName, SessionId.ToString());
			isOpened = true;

			return sessionId;
		}

		public override void Close()
		{
			// Only flips the state flags; stored resources stay alive until Dispose.
			if (!IsOpened || isClosed)
				return;

			isOpened = false;
			isClosed = true;
		}

		public override AgentMessage ReceiveMessage(uint timeOut)
		{
			return ReadMessage();
		}

		#endregion


		#region Static methods

		/// <summary>
		/// Answers a request whose session id is not known with an InvalidOperation message
		/// carrying UnknownSession and the given id. No cookie or compression is applied, and
		/// disposing the output stream ends the response body.
		/// </summary>
		internal static void MakeUnknownSessionResponse(HttpListenerContext context, string sessionId)
		{
			var agentMessage = new AgentMessage(typeof(SCMLib.Agent.Operations.InvalidOperation))
			{
				OperationStatus = new OperationStatus(ResultType.UnknownSession, sessionId)
			};

			using (var stream = context.Response.OutputStream)
			{
				SendAgentResponse(agentMessage, stream);
			}
		}

		#endregion

		#region Protected methods

		protected override void WriteMessage(AgentMessage message)
		{
			byte[] writtenData;

			if (!isOpened)
				throw new InvalidOperationException("Cannot receive data until session is opened");

			if (context == null) throw new InvalidOperationException("No client connected");

			try
			{
				// Appended on every reply so the client keeps sending the session id.
				context.Response.AppendCookie(cookieSet);

				byte[] data = new byte[0];
				// A null message produces an empty body.
				if (message != null)
				{
					data = Encoding.UTF8.GetBytes(XmlHelper.XmlSerialize(message, xs));
				}

				writtenData = data;

				// Compresses only when the client's Accept-Encoding mentions gzip.
				if (NeedCompression(context.Request.Headers))
				{
					var compressedData = CompressData(writtenData);
					context.Response.AppendHeader("Content-Encoding", "gzip");
					writtenData = compressedData;
				}

				// Set after compression so the length matches the bytes actually written.
				context.Response.ContentLength64 = writtenData.Length;
				context.Response.OutputStream.Write(writtenData, 0, writtenData.Length);
				context.Response.OutputStream.Close();
			}
			finally
			{
				// Runs even on failure, so the context is always released; any later write throws
				// until a new Context is assigned.
				context.Response.Close();
				context = null;
			}
		}



		protected override AgentMessage ReadMessage()
		{
			if (!isOpened)
				throw new InvalidOperationException("Cannot receive data until session is opened");

			// With no attached request there is nothing to read, so null is returned rather than
			// an exception.
			if (context == null) return null;

			byte[] buffer = null;
			var request = context.Request;
			switch (request.ContentLength64)
			{
				// A known length is read in a loop because Read may return fewer bytes than
				// requested; if the stream ends early, the unread tail of the buffer stays zero.
				case > 0:
					buffer = new byte[request.ContentLength64];
					int offset = 0;
					while (offset < buffer.Length)
					{
						var read = request.InputStream.Read(buffer, offset, buffer.Length - offset);
						if (read <= 0)
							break;
						offset += read;
					}
					break;

				case 0:
					throw new System.IO.InvalidDataException("Zero data recieved from the client");

				// A negative length means the size is unknown, so the body is read byte by byte
				// until end of stream.
				case < 0:
					using (var stream = new System.IO.MemoryStream())
					{
						while (true)
						{
							var newByte = request.InputStream.ReadByte();
							if (newByte == -1)
								break;

							stream.WriteByte((byte)newByte);
						}
						buffer = stream.ToArray();
					}
					break;
			}

			// Only an exact, case-insensitive "gzip" Content-Encoding triggers decompression.
			if (NeedDecompression(request.Headers))
			{
				buffer = DecompressData(buffer);
			}

			var str = Encoding.UTF8.GetString(buffer);
			var res = SCMLib.XmlHelper.XmlDeserialize<AgentMessage>(str, xs);
			// A message that fails to deserialize is traced but still returned as null, and it
			// still refreshes lastMessageTime.
			if (res == null)
			{
				Tracer.TraceFormatInfo(string.Format("SessionId: {0}. Wrong formatted agent mesage:' {1}'", this.sessionId, str), Array.Empty<object>());
			}
			lastMessageTime = DateTime.UtcNow;
			return res;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var resource in resources.Values)
				{
					resource.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private methods

		private static byte[] GetMessageBytes(AgentMessage message)
		{
			if (message == null)
				return new byte[0];

			return Encoding.UTF8.GetBytes(XmlHelper.XmlSerialize(message, xs));
		}

		private static void SendAgentResponse(AgentMessage agentMessage, System.IO.Stream stream)
		{
			var data = GetMessageBytes(agentMessage);
			stream.Write(data, 0, data.Length);
		}

		private bool NeedDecompression(System.Collections.Specialized.NameValueCollection headers) =>
			HeaderContainsValue(headers, "Content-Encoding", "gzip");

		/// <summary>
		/// Matches the whole header value, so a value such as "gzip, deflate" does not count.
		/// </summary>
		private bool HeaderContainsValue(System.Collections.Specialized.NameValueCollection headers,
			string headerName, string headerValue)
		{
			foreach (var key in headers.AllKeys)
			{
				if (StringComparer.OrdinalIgnoreCase.Equals(key, headerName))
				{
					if (StringComparer.OrdinalIgnoreCase.Equals(headers[key], headerValue))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool NeedCompression(System.Collections.Specialized.NameValueCollection headers)
		{
			foreach (var key in headers.AllKeys)
			{
				if (StringComparer.OrdinalIgnoreCase.Equals(key, "Accept-Encoding"))
				{
					// A substring search, so "deflate, gzip" qualifies.
					if (headers[key].IndexOf("gzip", StringComparison.OrdinalIgnoreCase) != -1)
					{
						return true;
					}
				}
			}
			return false;
		}

		private byte[] CompressData(byte[] data)
		{
			using var resultStream = new System.IO.MemoryStream();
			// leaveOpen keeps resultStream usable after the GZipStream is disposed; the dispose
			// writes the gzip trailer, so ToArray must come after this block.
			using (var compressionStream = new GZipStream(resultStream, CompressionMode.Compress, true))
			{
				compressionStream.Write(data, 0, data.Length);
			}

			return resultStream.ToArray();
		}

		private byte[] DecompressData(byte[] data)
		{
			using var resultStream = new System.IO.MemoryStream();
			using (var compressedStream = new System.IO.MemoryStream(data))
			using (var decompressionStream = new GZipStream(compressedStream, CompressionMode.Decompress, true))
			{
				// Reads one byte at a time until ReadByte returns -1 at the end of the compressed
				// data.
				while (true)
				{
					var b = decompressionStream.ReadByte();
					if (b != -1)
					{
						resultStream.WriteByte((byte)b);
					}
					else
					{
						break;
					}
				}
			}

			return resultStream.ToArray();
		}
		#endregion
	}
}
