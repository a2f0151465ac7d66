/*
 * Builds and sends one notification email per Send call through a new EmailClient, which is
 * disposed when the call ends. The order is fixed. The sending options (collector and summary
 * data) go first. Then, only if the provider's SendChanges is set, come the changes in chunks
 * sized by the client, followed by the options again with a changes summary appended. The
 * recipient list follows, and last comes the send, whose result node is turned into a
 * SendEmailResult. Each node built by EmailSenderArgsFactory is disposed here once it has been
 * passed on.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    using System.Threading;
    using Ellavan.AuditCore;

    internal class EmailSender
    {
        private readonly CancellationToken cancellationToken;
        private readonly EmailSenderArgsFactory emailSenderArgsFactory;
        private readonly IEmailSenderArgsProvider emailSenderArgsProvider;

        public EmailSender(IEmailSenderArgsProvider emailSenderArgsProvider, CancellationToken cancellationToken)
        {
            this.emailSenderArgsProvider = emailSenderArgsProvider;
            this.emailSenderArgsFactory = new EmailSenderArgsFactory(emailSenderArgsProvider);
            this.cancellationToken = cancellationToken;
        }

        public SendEmailResult Send()
        {
            using(var emailClient = new EmailClient
                             (
                                 this.cancellationToken
                             ))
            {
                this.GetCollectorDataAndSummaryDataNode(emailClient);
                this.AddEmailNode(emailClient);
                // Runs inside the using block, so the client is cleared and disposed after the
                // send, also when the send throws.
                return this.SendEmail(emailClient);
            }
        }

        /// <summary>
        /// Besides setting the options, this adds the changes within the same scope. Both nodes
        /// must stay alive until CreateChangesNodes returns, because the summary node is extended
        /// and sent again there.
        /// </summary>
        private void GetCollectorDataAndSummaryDataNode(EmailClient emailClient)
        {
            using(var collectorData = this.emailSenderArgsFactory.GetCollectorDataNode())
            using(var summaryData = this.emailSenderArgsFactory.GetSummaryDataNode())
            {
                emailClient.SetEmailSendingOptions
                (
                    collectorData,
                    summaryData
                );

                this.CreateChangesNodes(emailClient, collectorData, summaryData);
            }
        }

        private void CreateChangesNodes(EmailClient emailClient, IACNode collectorData, IACNode summaryData)
        {
            if(!this.emailSenderArgsProvider.SendChanges)
            {
                return;
            }

            // Each chunk holds at most MaxChangesPerProcessingChunk changes. The enumeration is
            // lazy, so the provider's changes are read while the chunks are being added.
            foreach(var changes in this.emailSenderArgsFactory.GetChangesNodes(emailClient.MaxChangesPerProcessingChunk()))
            {
                emailClient.AddChanges(changes);
                changes.Dispose();
            }

            this.AddChangesSummaryNode(emailClient, collectorData, summaryData);
        }

        /// <summary>
        /// The summary node is appended to summaryData, which already went to the client once.
        /// SetEmailSendingOptions is therefore called a second time to pass the extended node.
        /// </summary>
        private void AddChangesSummaryNode(EmailClient emailClient, IACNode collectorData, IACNode summaryData)
        {
            using(var changesSummary = this.emailSenderArgsFactory.GetChangesSummaryNode())
            {
                summaryData.AddChild(changesSummary);
            }

            emailClient.SetEmailSendingOptions
            (
                collectorData,
                summaryData
            );
        }

        private void AddEmailNode(EmailClient emailClient)
        {
            using(var emails = this.emailSenderArgsFactory.GetEmailsNode())
            {
                emailClient.AddEmails(emails);
            }
        }

        /// <summary>
        /// The result node is disposed in finally, also when Send or ProcessSendResult throws. In
        /// that case the exception propagates and no result is returned.
        /// </summary>
        private SendEmailResult SendEmail(EmailClient emailClient)
        {
            var sendResult = (IACNode)null;
            var result = default(SendEmailResult);
            try
            {
                emailClient.Send(out sendResult);

                result = EmailSenderHelper.ProcessSendResult(sendResult);
            }
            finally
            {
                sendResult?.Dispose();
            }

            return result;
        }
    }
}
