/*
 * Carries one command or reply between server and agent as XML. The object payload and
 * CommandStatus are hidden from XML. They travel instead as Base64 text of SerializationContainer
 * output through BinaryPayload and BinaryCommandStatus, so serialized objects can ride inside the
 * XML text.
 */
using System;
using System.Xml.Serialization;

using FSCRLib.Impl;
using FSCRLib.Agent.Operations;

namespace FSCRLib.Agent
{
	/// <summary>
	/// Used for exchange between Agent and Server.
	/// Holds a command, params and Operation result.
	/// Addressed by specificed agent.
	/// </summary>
	/// <exclude/>	
	[Serializable()]
    public class AgentMessage
    {
        /// <summary>
        /// Numbered message file patterns: {0} takes the session's message counter, for example
        /// client4.xml.
        /// </summary>
        public const string ClientMessageFile = "client{0}.xml";

        public const string AgentMessageFile = "agent{0}.xml";

        private string commandType;

        private object payload;

        private CommandStatus commandStatus;

		private Guid sessionId = Guid.Empty;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer; SessionId stays Guid.Empty.
        /// </summary>
        public AgentMessage()
        {
		}

		public AgentMessage(Guid sessionId)
		{
			this.sessionId = sessionId;
		}

		/// <summary>
		/// A null source leaves all defaults. Otherwise it copies the command and session id,
		/// deep-copies the payload and clones the status when one is present.
		/// </summary>
		public AgentMessage(AgentMessage fsam)
        {
            if (fsam == null)
                return;

            this.CommandType = fsam.CommandType;
			this.SessionId = fsam.SessionId;
			this.Payload = Funcs.DeepCopy(fsam.Payload);
            if (fsam.CommandStatus != null)
                this.CommandStatus = fsam.CommandStatus.Clone();
        }

        public string CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }

        public Guid SessionId
        {
			get { return sessionId; }
			set { sessionId = value; }
        }

        public string BinaryPayload
        {
            get
            {
                // A null serialization result is exposed as null rather than empty text; setting
                // null clears the payload.
                byte[] buff = SerializationContainer.Serialize(payload);
				if (buff != null)
					return Convert.ToBase64String(buff);
				else
					return null;
            }
            set
            {
				if (value != null)
					payload = SerializationContainer.Deserialize(Convert.FromBase64String(value));
				else
					payload = null;
            }
        }

        [XmlIgnore]
        public Object Payload
        {
            get { return this.payload; }
            set { this.payload = value; }
        }

        public string BinaryCommandStatus
        {
            get
            {
                byte[] buff = SerializationContainer.Serialize(commandStatus);
				if (buff != null)
					return Convert.ToBase64String(buff);
				else
					return null;
            }
            set
            {
				if (value != null)
					commandStatus = (CommandStatus)SerializationContainer.Deserialize(Convert.FromBase64String(value));
				else
					commandStatus = null;
            }
        }

        [XmlIgnore]
        public CommandStatus CommandStatus
        {
            get { return commandStatus; }
            set { commandStatus = value; }
        }

    }
}
