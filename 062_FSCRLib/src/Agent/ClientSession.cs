/*
 * Gives an agent client a file-based message channel to one server. Open checks that the server's
 * remote messages directory exists, creates a fresh session Guid and a subdirectory named after
 * it, and only then can WriteMessage and ReadMessage run. Messages are XML files named from the
 * shared message counter: a write goes to a temporary name and is then renamed, and a read deletes
 * the file once it has loaded. PushData and TakeOperationResult move whole folders into and out of
 * the same session directory, each folder named by a Guid the caller passes in.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;
using FSCRLib.UFunctions;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.Common;
using Ellavan.Common.RepositoryLib;

#endregion

namespace FSCRLib.Agent
{
    /// <summary>
    /// Uses isOpened, sessionId, messageCounter, the serializer xs and CheckActiveSession from
    /// Session, and builds every path under the directory configured for serverName.
    /// </summary>
    internal class ClientSession : Session
    {
        #region Fields

        // Server name
        protected string serverName;

        #endregion Fields

        #region Constructors and Destructors

        public ClientSession(string server)
        {
            this.serverName = server;
        }

        #endregion Constructors and Destructors

        #region Properties

        public string ServerName
        {
            get
            {
                return this.serverName;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// If the messages directory is missing, no Guid is made and isOpened stays false, so the
        /// caller can call Open again later.
        /// </summary>
        public override Guid Open()
        {
            if (this.isOpened)
            {
                throw new AgentConnectionException(new InvalidOperationException(I18Attribute.mv(912383195)));
            }

            // Check path available.
            if (Directory.Exists(AgentConfigurator.GetAgentRemoteMessagesDirectory(this.serverName)))
            {
                // Create SessionID.
                this.sessionId = Guid.NewGuid();

                // The directory is created before isOpened is set, so if creation throws, the
                // session stays closed even though sessionId already holds the new Guid.
                Directory.CreateDirectory(this.GetRemoteSessionPath(this.serverName));
                this.isOpened = true;
            }
            else
            {
                throw new AgentConnectionException(new InvalidOperationException(I18Attribute.mv(912383227)));
            }

            return this.sessionId;
        }

        protected override void WriteMessage(AgentMessage message)
        {
            this.CheckActiveSession();

            // Uses messageCounter + 1. With the counter at 0, the first message gets number 1, and
            // the counter becomes 1 only after the rename succeeds. A failure before that leaves
            // the counter unchanged, so the same number is used next time.
            string destFileName = Funcs.Combine(this.GetRemoteSessionPath(this.serverName), Funcs.Formatter(I18Attribute.mv(912382976), this.messageCounter + 1));
            // The temporary file sits in the same folder as the final file, so File.Move is a
            // rename, and the final name appears only once the XML is fully written.
            string tempFileName = Funcs.Combine(this.GetRemoteSessionPath(this.serverName), I18Attribute.mv(912383073) + Funcs.Formatter(I18Attribute.mv(912382976), this.messageCounter + 1));

            // Check destination file does not exist. Write error otherwise.
            if (File.Exists(destFileName))
            {
                // An existing destination stops the write before anything is saved, so an unread
                // earlier file is never overwritten.
                throw new AgentConnectionException(new InvalidOperationException(Funcs.CurrentCultureFormatter(I18Attribute.mv(912383081), destFileName)));
            }

            // Save Exchange message to XML file.
            Funcs.SaveToXml(message, xs, tempFileName);

            // Rename temp file to full session name.
            File.Move(tempFileName, destFileName);

            // Increment message counter.
            this.messageCounter++;
        }

        /// <summary>
        /// Builds the name from the current counter with a different pattern than WriteMessage, so
        /// after the first write (counter 1) it looks for number 1 under the read pattern. It
        /// leaves the counter alone and returns null when the file is absent or loads as null, so
        /// callers can poll it.
        /// </summary>
        protected override AgentMessage ReadMessage()
        {
            this.CheckActiveSession();

            AgentMessage agentMessage = null;

            // Set filename.
            string sessionFile = Funcs.Combine(this.GetRemoteSessionPath(this.serverName), Funcs.Formatter(I18Attribute.mv(912383092), this.messageCounter));

            // Check whether operator message exists.
            if (File.Exists(sessionFile))
            {
                // Read operator message.
                agentMessage = Funcs.LoadFromXml<AgentMessage>(sessionFile, xs, true);

                if (agentMessage != null)
                {
                    try
                    {
                        // Delete operator message file after successful receiving.   
                        File.Delete(sessionFile);
                    }
                    catch (Exception e)
                    {
                        // A failed delete is only traced and the message is still returned.
                        // Because the counter does not change, the next call reads the same file
                        // again.
                        Tracer.TraceFormatInfo(I18Attribute.mv(912383118), sessionFile, e);
                    }
                }
            }

            return agentMessage;
        }

        /// <summary>
        /// The path is the server's messages directory plus the session Guid in its default string
        /// form, so it only points at this session after Open has set sessionId.
        /// </summary>
        protected virtual string GetRemoteSessionPath(string server)
        {
            return Funcs.Combine(AgentConfigurator.GetAgentRemoteMessagesDirectory(server), this.sessionId.ToString());
        }

        /// <summary>
        /// Copies the contents of the subfolder named by the given Guid into destDirectory, then
        /// deletes that subfolder recursively. If the copy throws, the delete is not reached and
        /// the remote folder stays.
        /// </summary>
        public void TakeOperationResult(Guid sessionId, string destDirectory)
        {
            string currentRemoteSessionPath = Funcs.Combine(this.GetRemoteSessionPath(this.serverName), sessionId.ToString());

            // Create destination directory if it does not exist
            if (!Directory.Exists(destDirectory))
            {
                Funcs.CreateDirectory(destDirectory);
            }

            Funcs.CopyDirectoryContent(currentRemoteSessionPath, destDirectory);

            Directory.Delete(currentRemoteSessionPath, true);
        }

        /// <summary>
        /// Stages the listed entries in a randomly named folder and renames it to the Guid-named
        /// folder only after every copy has finished, so that name appears with complete content.
        /// If either name already exists, it throws before creating anything.
        /// </summary>
        public void PushData(Guid sessionId, string srcDirectory, ICollection<string> files)
        {
            string tempPath = Funcs.Combine(this.GetRemoteSessionPath(this.serverName), Path.GetRandomFileName());
            string srcFileName;
            string destFileName = Funcs.Combine(this.GetRemoteSessionPath(this.serverName), sessionId.ToString());

            if (Directory.Exists(tempPath))
            {
                throw new AgentConnectionException(new InvalidOperationException(Funcs.Formatter(I18Attribute.mv(912383146), tempPath)));
            }

            if (Directory.Exists(destFileName))
            {
                throw new AgentConnectionException(new InvalidOperationException(Funcs.Formatter(I18Attribute.mv(912383146), destFileName)));
            }

            Funcs.CreateDirectory(tempPath);

            foreach (string i in files)
            {
                srcFileName = Funcs.Combine(srcDirectory, i);
                // Each entry is relative to srcDirectory, and its parent folder is recreated under
                // the staging folder. For example, entry "logs\a.txt" creates staging\logs and the
                // file is copied to staging\logs\a.txt.
                string destDirectory = FileInfoU.GetParent(Funcs.Combine(tempPath, i));

                Directory.CreateDirectory(destDirectory);

                // A directory entry has its contents copied into that parent folder, not into a
                // subfolder with its own name. File.GetAttributes throws for a missing source,
                // which ends the loop before the final move.
                if ((File.GetAttributes(srcFileName) & FileAttributes.Directory) > 0)
                {
                    Funcs.CopyDirectoryContent(srcFileName, destDirectory);
                }
                else
                {
                    FileHelper.FileCopy(srcFileName, Funcs.Combine(destDirectory, new FileInfo(srcFileName).Name));
                }
            }

            Directory.Move(tempPath, destFileName);
        }

        /// <summary>
        /// Opens an existing file and flushes its OS buffers to disk through the native call on the
        /// stream's handle. If the call returns false, it throws a Win32Exception with the last
        /// Win32 error code.
        /// </summary>
        private static void FlushBinaryWriter(string path)
        {
            using (FileStream fs = File.Open(path, FileMode.Open))
            {
                if (!NativeMethods.FlushFileBuffers(fs.SafeFileHandle))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }
        } 
        

        #endregion Public Methods
    }

    /// <summary>
    /// Pairs a ResultType with an optional AgentOperationException. The default constructor leaves
    /// Result at Failure, so a status that is never set reads as failed.
    /// </summary>
    [Serializable]
    public class CommandStatus
    {
        #region Fields

        // Command result status.
        private ResultType result = ResultType.Failure;

        // Reason of status result. Can be exception or message.
        private AgentOperationException resultException;

        #endregion Fields

        #region Public Constructors and Destructors

        // Class constructor.
        public CommandStatus()
        {
        }

        // Class constructor.
        public CommandStatus(ResultType result, AgentOperationException resultException)
        {
            this.result = result;
            this.resultException = resultException;
        }

        #endregion Public Constructors and Destructors

        #region Public Properties

        // Get/set method for property 'result'.
        public ResultType Result {
            get
            {
                return this.result;
            }

            set
            {
                this.result = value;
            }
        }

        // Get/set method for property 'resultException'.
        public AgentOperationException ResultException
        {
            get
            {
                return this.resultException;
            }

            set
            {
                this.resultException = value;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns an independent copy made by Funcs.DeepCopy, so changing the clone's Result or
        /// ResultException does not affect this instance.
        /// </summary>
        public CommandStatus Clone()
        {
            return Funcs.DeepCopy(this);
        }

        #endregion Public Methods
    }
}
