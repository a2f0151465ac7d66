/*
 * Exchanges messages and operation files with the server through a directory named by the session
 * id under AgentConfigurator.AgentLocalMessagesDirectory. Incoming client{n}.xml files are read
 * and deleted in order, and replies are written as agent{n}.xml using the same counter. Each
 * operation's files live in a subdirectory named by its process id. Open needs both directories to
 * exist and works only once, and a closed session cannot be reopened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FSCRLib.Properties;
using PrivaLio;
using PrivaLio.FileHelper;

namespace FSCRLib.Agent
{
	/// <summary>
	/// Session to exchange files between specified agent and server.
	/// </summary>
	internal class AgentSession : Session
	{
		protected DateTime lastMessageTime;

		protected int maxDuration = 86400;//day

		private ICollection<Guid> _operationCollection = new List<Guid>();

		public AgentSession(Guid sessionID)
		{
			this.sessionId = sessionID;
		}

		public int MaxDuration
		{
			get { return maxDuration; }
			set { maxDuration = value; }
		}

		/// <summary>
		/// Seconds since the last message minus maxDuration; positive means the limit is passed.
		/// For example, 90000 seconds idle gives 90000 - 86400 = 3600.
		/// </summary>
		public int Overrunning
		{
			get
			{
				return (int)(DateTime.UtcNow - lastMessageTime).TotalSeconds - maxDuration;
			}
		}

		public ICollection<Guid> Operations
		{ get { return _operationCollection; } }

		public override Guid Open()
		{
			if (isClosed)
				throw new AgentConnectionException(new InvalidOperationException("Session has been closed"));

			if (isOpened)
				throw new AgentConnectionException(new InvalidOperationException("Session has been opened"));

			if (System.IO.Directory.Exists(AgentConfigurator.AgentLocalMessagesDirectory))
			{
				if (!System.IO.Directory.Exists(this.GetLocalSessionPath()))
					throw new AgentConnectionException(new InvalidOperationException("Specified local session is absent"));

				isOpened = true;
			}
			else
				throw new AgentConnectionException(new InvalidOperationException("Local storage directory is absent"));

			creationTime = DateTime.UtcNow;
			lastMessageTime = creationTime;

			return sessionId;
		}

		public override void Close()
		{
			if (!IsOpened || this.isClosed)
				return;

			this.isOpened = false;
			this.isClosed = true;
		}

		protected override void WriteMessage(AgentMessage fsaMessage)
		{
			CheckActiveSession();

			// With messageCounter 4 this writes agent4.xml, the reply to the client4.xml just
			// read. An existing file means a reply for that number was already written, so it
			// throws rather than overwrite.
			string fileName = Funcs.Combine(this.GetLocalSessionPath(), Funcs.Formatter(AgentMessage.AgentMessageFile, messageCounter));
			string tempFileName = Funcs.Combine(this.GetLocalSessionPath(), "temp_" + Funcs.Formatter(AgentMessage.AgentMessageFile, messageCounter));
			if (System.IO.File.Exists(fileName))
				throw new AgentConnectionException(new InvalidOperationException(Funcs.CurrentCultureFormatter("File={0} already exists...", fileName)));

			// Written under a temp_ name and then moved, so the file appears under its final name
			// only when complete.
			PrivaLio.Funcs.SaveToXml(fsaMessage, xs, tempFileName);
			System.IO.File.Move(tempFileName, fileName);
		}

		protected override AgentMessage ReadMessage()
		{
			CheckActiveSession();

			AgentMessage result = null;
			// Looks for the next expected client file; null means it has not arrived yet. The
			// counter advances only after a successful load, so a failed delete is only traced:
			// that file will not be read again.
			string fileName = Funcs.Combine(this.GetLocalSessionPath(), Funcs.Formatter(AgentMessage.ClientMessageFile, messageCounter + 1));
			if (System.IO.File.Exists(fileName))
			{
				try
				{
					result = FSCRLib.Funcs.LoadFromXml<AgentMessage>(fileName, xs, true);
					if (result != null)
					{
						++messageCounter;
						try
						{
							System.IO.File.Delete(fileName);
						}
						catch (Exception ex)
						{
							Tracer.TraceFormatInfo(Resources.UnableToDeleteFile, fileName, ex);
						}
					}
				}
				catch
				{
					throw;
				}
			}
			return result;
		}

		internal virtual string GetLocalSessionPath()
		{
			return Funcs.Combine(AgentConfigurator.AgentLocalMessagesDirectory, this.sessionId.ToString());
		}

		/// <summary>
		/// Copies each relative path from baseDirectory into the process-id folder, keeping its
		/// layout. A directory item is copied with its contents; a file item such as logs\a.txt
		/// lands at &lt;processID&gt;\logs\a.txt, with parent folders created.
		/// </summary>
		internal void PutOperationResult(Guid processID, string baseDirectory, ICollection<string> relativePaths)
		{
			string destinationBase = Funcs.Combine(this.GetLocalSessionPath(), processID.ToString());

			if (!System.IO.Directory.Exists(destinationBase))
				Funcs.CreateDirectory(destinationBase);

			//copy all collected files to distributive location
			foreach (string item in relativePaths)
			{
				string from = Funcs.Combine(baseDirectory, item);
				string to;
				if (System.IO.FileAttributes.Directory == (File.GetAttributes(from) & FileAttributes.Directory))
				{
					to = Funcs.Combine(destinationBase, item);
					Directory.CreateDirectory(to);
					Funcs.CopyDirectoryContent(from, to);
				}
				else
				{
					to = Directory.GetParent(Funcs.Combine(destinationBase, item)).FullName;
					Directory.CreateDirectory(to);
					FileHelper.FileCopy(from, Funcs.Combine(to, new FileInfo(from).Name));
				}
			}
		}

		/// <returns>operation result exists or not</returns>
		internal bool GetOperationParam(Guid processID, string destinationCopyTo)
		{
			string fromDir = Funcs.Combine(this.GetLocalSessionPath(), processID.ToString());
			if (System.IO.Directory.Exists(fromDir))
			{
				Funcs.CopyDirectoryContent(fromDir, destinationCopyTo);
				return true;
			}

			return false;
		}

		public void DeleteOperationResult(Guid processID)
		{
			string destination = Funcs.Combine(this.GetLocalSessionPath(), processID.ToString());
			if (System.IO.Directory.Exists(destination))
				System.IO.Directory.Delete(destination, true);
		}
	}
}
