using System;
using Ellavan.AuditCore;

namespace Ellavan.Interop.Interfaces
{
    /// <summary>
    /// The product's e-mail notification component: takes the sending options (collector and
    /// summary data nodes), the recipients and the changes as configuration nodes, and sends,
    /// answering with a result node (status, status_code, invalid_addresses).
    /// </summary>
    public interface IEmailNotificationClient : IDisposable
    {
        uint MaxChangesPerProcessingChunk();

        void SetEmailSendingOptions(IACNode collectorData, IACNode summaryData);

        void ReadEmailsFromConfigServer();

        void AddEmails(IACNode email);

        void AddChanges(IACNode changes);

        void Send(out IACNode result);

        void SendAsync(out IACNode result);

        void Clear();
    }
}
