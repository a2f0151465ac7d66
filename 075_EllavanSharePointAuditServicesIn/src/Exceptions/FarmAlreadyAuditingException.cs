/*
 * Exception that reports a farm already being audited, carrying the farm's id and the auditing
 * container and server strings as read-only properties set only by the two non-serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.Exceptions
{
    public class FarmAlreadyAuditingException : Exception
    {
        public Guid FarmId { get; }
        public string AuditingFarmContainer { get; }
        public string AuditingFarmServer { get; }

        /// <summary>
        /// Passes no message to the base class, so Message is the default text that Exception
        /// supplies.
        /// </summary>
        public FarmAlreadyAuditingException(Guid farmId, string auditingFarmContainer, string auditingFarmServer)
        {
            this.FarmId = farmId;
            this.AuditingFarmContainer = auditingFarmContainer;
            this.AuditingFarmServer = auditingFarmServer;
        }

        /// <summary>
        /// Same as the first constructor, but also forwards a message and the exception that caused
        /// this one.
        /// </summary>
        public FarmAlreadyAuditingException(Guid farmId, string auditingFarmContainer, string auditingFarmServer, string message, Exception innerException) : base(message, innerException)
        {
            this.FarmId = farmId;
            this.AuditingFarmContainer = auditingFarmContainer;
            this.AuditingFarmServer = auditingFarmServer;
        }

        public FarmAlreadyAuditingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
