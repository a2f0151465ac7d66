using System;
using System.Xml.Serialization;
using SCMLib.Agent.Operations;

namespace SCMLib.Agent
{
	/// <summary>
	/// Provides a message for agent communication. Used to tell the receiver which type of operation 
	/// should be performed and how a binary object (Base64 encoded string) should be unserialized. This class can
	/// be serialized to XML and deserialized back.
	/// </summary>
	[Serializable]
	public sealed class AgentMessage
	{
        /// <summary>
        /// Marker of invalid operation type.
        /// </summary>
        public static readonly string InvalidOperationType = string.Empty;

		public AgentMessage(Type operationType)
		{
			// The assembly-qualified name lets the receiver resolve the exact operation type.
			OperationTypeString = operationType.AssemblyQualifiedName;
		}

        /// <summary>
        /// Gets or sets the operation status.
        /// </summary>
        /// <value>
        /// The operation status.
        /// </value>
        [XmlIgnore]
        public OperationStatus OperationStatus
        {
            get 
            {
                // The status is decoded again from BinaryOperationStatus on every get. Changes to
                // the returned object are lost unless it is assigned back.
                return string.IsNullOrEmpty(BinaryOperationStatus) ?
                    null :
                    PayloadSerializer.FromBinaryJson<OperationStatus>(BinaryOperationStatus); 
            }
            set 
            { 
                BinaryOperationStatus = value == null ? null : PayloadSerializer.ToBinaryJson(value);
            }
        }

		/// <summary>
		/// Gets or sets the type of the operation.
		/// </summary>
		public string OperationTypeString { get; set; }

		/// <summary>
		/// Gets or sets the optional payload.
		/// </summary>
		public string BinaryPayload { get; set; }

		/// <summary>
		/// Gets or sets the operation status.
		/// </summary>
		public string BinaryOperationStatus { get; set; }


	}
}
